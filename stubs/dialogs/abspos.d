# abspos.d - a window without flow layout: the controls keep their positions.
window flow=0 text=Positioner
control 1 label x=10 y=10 cx=100 cy=10 text=Uppe till vänster
control 2 edit x=120 y=40 cx=60 cy=12 flags=0x8 text=
control 3 label x=10 y=70 cx=150 cy=10 text=
control 4 button x=10 y=90 cx=60 cy=14 flags=0x2008 text=Visa
control 5 button x=80 y=90 cx=60 cy=14 flags=0x2008 text=Tillbaka
control 6 mle x=10 y=110 cx=120 cy=24 flags=0x1000 text=
on command 4 settext 3 Du skrev {2}
on command 5 load aspmain.d
