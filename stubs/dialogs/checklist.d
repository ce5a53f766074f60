# checklist.d - a list with a check column and a header row, three rows a page; its selected
# row (4) is on the second page. A phone draws it with ListControlMob.
window flow=1 text=Kryss
control 20 listctrl x=5 y=5 cx=100 cy=48 value=4 text=
column 20 width=60 type=0 align=0 text=Vara
column 20 width=20 type=0 align=1 text=Antal
column 20 width=20 type=4 align=0 text=Vald
row 20 Äpple|3|N
row 20 Päron|7|N
row 20 LCHEAD:navy:|x|Frukt
row 20 Plommon|2|N
row 20 Kiwi|5|N
control 21 button x=5 y=60 cx=50 cy=14 flags=0x2008 text=Spara
control 22 button x=60 y=60 cx=50 cy=14 flags=0x2008 text=Sida 1

on command 22 setvalue 20 1
