// Page script of quararix.aspx on phones: the same hidden-field handling as on the PC.
document.write('<script src="JScript1.js"></scr' + 'ipt>');
