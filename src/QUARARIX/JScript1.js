// Page script of quararix.aspx (PC and PDA): carries out what MainForm leaves in the hidden
// fields of Form1 and the helpers its controls call.
function F(id) { return document.getElementById(id); }

function Submit() { F('Form1').submit(); }

// Runs from the body's onload.
function InitialCheck(timeout, type) {
    Resize();
    var a = F('Alert');
    if (a && a.value.length > 0) {
        // "?text" asks (yes/no, ok/cancel, retry/cancel), "!text" tells; the answer goes back.
        var t = a.value.substring(1);
        if (a.value.charAt(0) == '?') a.value = confirm(t) ? '1' : '0';
        else { alert(t); a.value = '1'; }
        Submit();
        return;
    }
    var fr = F('Frames');
    if (fr && fr.value.length > 0) LayoutFrames(fr.value);
    var cmd = F('Cmd');
    if (cmd && cmd.value.length > 0) FrameCommands(cmd.value);
    var nd = F('NewDialog');
    if (nd && nd.value.length > 0) { window.open('quararix.aspx?dlg=new', '_blank', nd.value); nd.value = ''; }
    var tm = F('Timer');
    if (tm && tm.value.indexOf('S,') == 0) {
        window.setTimeout(function () { F('TimerElapsed').value = '1'; Submit(); }, parseInt(tm.value.substring(2), 10));
    }
    var fc = F('CtrlFocus');
    if (fc && fc.value.length > 0 && F(fc.value) && F(fc.value).focus) F(fc.value).focus();
}

// Keeps the window size in "size" ("width,height") for the server to ask.
function Resize() {
    var s = F('size');
    if (s) s.value = (window.innerWidth || document.body.clientWidth) + ',' + (window.innerHeight || document.body.clientHeight);
}

// "letter,size,url|...": T/B are rows, L/R columns around M in the top window (pc.htm).
function LayoutFrames(s) {
    var rows = window.top.document.getElementById('rows'), cols = window.top.document.getElementById('cols');
    if (!rows || !cols) return;
    var r = rows.rows.split(','), c = cols.cols.split(',');
    var items = s.split('|');
    for (var i = 0; i < items.length; i++) {
        var p = items[i].split(',');
        var url = p.slice(2).join(',');
        if (p[0] == 'T') r[0] = p[1];
        if (p[0] == 'B') r[2] = p[1];
        if (p[0] == 'L') c[0] = p[1];
        if (p[0] == 'R') c[2] = p[1];
        if (url.length > 0 && p[0] != 'M' && window.top.frames[p[0]]) window.top.frames[p[0]].location.href = url;
    }
    rows.rows = r.join(',');
    cols.cols = c.join(',');
}

// "letter,text|...": loads text (an address) into that frame; QUIT ends the page.
function FrameCommands(s) {
    var items = s.split('|');
    for (var i = 0; i < items.length; i++) {
        if (items[i] == 'QUIT') { window.top.location.replace('about:blank'); return; }
        var n = items[i].indexOf(',');
        var f = window.top.frames[items[i].substring(0, n)];
        if (f) f.location.href = items[i].substring(n + 1);
    }
}

// Sends the frame command event n of the dialog in this window (CmdArgs=F<n>).
function FrameCmd(n) {
    F('CmdArgs').value = 'F' + n;
    Submit();
}

function OnlyNumeric(field) {
    var v = field.value.replace(/[^0-9]/g, '');
    if (v != field.value) field.value = v;
    return true;
}

// A list control row was clicked: mark it and keep "ctrlid=row" in List.
function SetSel(row, dblclick, ctrlid, nrow, hidden) {
    var tab = row.parentNode;
    for (var i = 0; i < tab.rows.length; i++) {
        if (tab.rows[i].id && tab.rows[i].id.indexOf(ctrlid + '_') >= 0) {
            tab.rows[i].style.backgroundColor = '';
            tab.rows[i].style.color = '';
        }
    }
    row.style.backgroundColor = '#000080';
    row.style.color = '#ffffff';
    var list = F('List'), parts = list.value.length > 0 ? list.value.split(',') : [], out = [];
    for (var j = 0; j < parts.length; j++)
        if (parts[j].split('=')[0] != ctrlid) out.push(parts[j]);
    out.push(ctrlid + '=' + nrow);
    list.value = out.join(',');
    if (dblclick) Submit();
}

// Checks a date typed as YYMMDD (or YYYYMMDD); a wrong one is marked and reported.
function DateCheck(id, format) {
    var e = F(id), v = e.value.replace(/[^0-9]/g, '');
    if (v.length == 0) { e.style.backgroundColor = ''; return true; }
    if (v.length == 8) v = v.substring(2);
    var m = parseInt(v.substring(2, 4), 10), d = parseInt(v.substring(4, 6), 10);
    var ok = v.length == 6 && m >= 1 && m <= 12 && d >= 1 && d <= new Date(2000 + parseInt(v.substring(0, 2), 10), m, 0).getDate();
    e.style.backgroundColor = ok ? '' : '#ffc0c0';
    if (ok) e.value = v;
    else alert('Felaktigt datum: ' + e.value + ' (' + format + ')');
    return ok;
}
