// Calendar of the PC date picker: show_office_calendar('Form1.DP<id>', ...) opens a month under
// the field; a click on a day writes it as YYMMDD.
function show_office_calendar(field, x, y, format) {
    var id = field.substring(field.indexOf('.') + 1), e = document.getElementById(id);
    var v = e.value.replace(/[^0-9]/g, ''), d = new Date();
    if (v.length == 6) d = new Date(2000 + parseInt(v.substring(0, 2), 10), parseInt(v.substring(2, 4), 10) - 1, 1);
    calendar_draw(id, d.getFullYear(), d.getMonth());
}

function calendar_pad(n) { return (n < 10 ? '0' : '') + n; }

function calendar_draw(id, year, month) {
    var e = document.getElementById(id), cal = document.getElementById('calendar');
    if (!cal) {
        cal = document.createElement('div');
        cal.id = 'calendar';
        cal.className = 'Calendar';
        document.body.appendChild(cal);
    }
    var r = e.getBoundingClientRect();
    cal.style.position = 'absolute';
    cal.style.left = (r.left + window.pageXOffset) + 'px';
    cal.style.top = (r.bottom + window.pageYOffset) + 'px';
    cal.style.display = 'block';
    var first = new Date(year, month, 1), days = new Date(year, month + 1, 0).getDate();
    var h = '<table><tr><td><a href="javascript:calendar_draw(\'' + id + '\',' + (month == 0 ? year - 1 : year) + ',' + (month + 11) % 12 + ')">&lt;</a></td>'
        + '<td colspan="5">' + year + '-' + calendar_pad(month + 1) + '</td>'
        + '<td><a href="javascript:calendar_draw(\'' + id + '\',' + (month == 11 ? year + 1 : year) + ',' + (month + 1) % 12 + ')">&gt;</a></td></tr><tr>';
    var col = (first.getDay() + 6) % 7;
    for (var i = 0; i < col; i++) h += '<td></td>';
    for (var day = 1; day <= days; day++) {
        var val = calendar_pad(year % 100) + calendar_pad(month + 1) + calendar_pad(day);
        h += '<td><a href="javascript:calendar_pick(\'' + id + '\',\'' + val + '\')">' + day + '</a></td>';
        if (++col % 7 == 0) h += '</tr><tr>';
    }
    cal.innerHTML = h + '</tr></table>';
}

function calendar_pick(id, val) {
    document.getElementById(id).value = val;
    document.getElementById('calendar').style.display = 'none';
}
