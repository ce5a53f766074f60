# htlogin.d - login dialog, the start dialog of phones: user id and password (kept in cookies
# when the boxes are ticked), a saved field, a phone list and link_click links.
window flow=1 text=Logga in
control 1 label x=5 y=5 cx=100 cy=10 text=Inloggning
control 2 label x=5 y=20 cx=100 cy=10 text=
control 3 label x=5 y=35 cx=40 cy=10 text=Användare:
control 10001 edit x=50 y=35 cx=60 cy=12 flags=0x8 text=
control 4 label x=5 y=50 cx=40 cy=10 text=Lösenord:
control 10002 edit x=50 y=50 cx=60 cy=12 flags=0x0808 text=
control 10020 check x=5 y=65 cx=100 cy=10 flags=0x0208 text=Kom ihåg användaren
control 10021 check x=5 y=80 cx=100 cy=10 flags=0x0208 text=Kom ihåg lösenordet
control 5 label x=5 y=95 cx=40 cy=10 text=Avdelning:
control 10003 edit x=50 y=95 cx=60 cy=12 flags=0x0208 text=
control 6 button x=5 y=110 cx=50 cy=14 flags=0x2008 text=Logga in
control 7 label x=5 y=126 cx=100 cy=10 flags=0x2808 text=Meny
control 8 listctrl x=5 y=140 cx=100 cy=48 flags=0x0800 text=
column 8 width=60 type=0 align=0 text=Val
column 8 width=30 type=0 align=1 text=Antal
row 8 Order|3
row 8 Lager|7
row 8 Kunder|12
row 8 Rapporter|1
control 9 button x=5 y=195 cx=50 cy=14 flags=0x2008 text=Bredd 320
control 11 button x=60 y=195 cx=50 cy=14 flags=0x2008 text=Stor text

on init settext 2 Start: {args}
on command 6 settext 2 Inloggad: {10001} ({10003})
on command 7 settext 2 Meny vald
on command 8 settext 2 Rad {8.value}
on command 9 setparam width 320
on command 11 setparam fontsize 120
