# aspmain.d - start dialog of the FENMERO stand-in: one control of every kind the page draws.
window flow=1 color=1 text=QUARARIX - huvudmeny
font 1 size=140 flags=2 family=Arial
font 2 size=90 flags=4 family=Verdana
color 1 r=240 g=244 b=250
color 2 r=0 g=0 b=160
color 3 r=255 g=255 b=210

control 10 label x=5 y=5 cx=150 cy=12 font=1 fg=2 text=QUARARIX
control 11 label x=5 y=20 cx=60 cy=10 text=Namn:
control 12 edit x=70 y=20 cx=80 cy=12 flags=0x8 text=
control 13 button x=160 y=20 cx=60 cy=14 flags=0x2008 text=&Hälsa
control 14 button x=230 y=20 cx=60 cy=14 flags=0x8 text=HTML-knapp
control 15 label x=5 y=36 cx=150 cy=10 fg=2 bg=3 font=2 text=
control 16 label x=5 y=52 cx=60 cy=10 text=Lösenord:
control 17 edit x=70 y=52 cx=80 cy=12 flags=0x0808 text=
control 19 label x=5 y=68 cx=60 cy=10 text=Anteckning:
control 18 mle x=70 y=68 cx=120 cy=28 flags=0x8 text=
control 20 label x=5 y=100 cx=60 cy=10 text=Fil:
control 21 edit x=70 y=100 cx=120 cy=12 flags=0x1000 text=
control 22 label x=5 y=116 cx=60 cy=10 flags=0x0808 text=Systemverktyg,SystemTools.aspx
control 23 label x=70 y=116 cx=60 cy=10 flags=0x2808 text=Länkknapp
control 24 label x=160 y=116 cx=60 cy=10 flags=0x4000000 text=<b>HTML-tagg</b>
control 35 label x=230 y=116 cx=60 cy=10 flags=0x4000000 text=[[HTLINK]]<i>Länktagg</i>
control 25 icon x=5 y=132 cx=20 cy=12 text=logo.gif,Logotyp
control 26 picture x=70 y=132 cx=50 cy=14 flags=0x0108 text=knapp.gif,Bildknapp
control 27 radio x=5 y=150 cx=40 cy=10 flags=0x2008 value=1 text=Ja
control 28 radio x=70 y=150 cx=40 cy=10 flags=0x2008 text=Nej
control 29 check x=160 y=150 cx=70 cy=10 flags=0x2008 text=Nyhetsbrev
control 30 label x=5 y=166 cx=60 cy=10 text=Datum:
control 31 date x=70 y=166 cx=60 cy=12 text=261213
control 32 combo x=5 y=182 cx=60 cy=12 flags=0x8 text=
items 32 Ett|Två|Tre
control 33 dropdown x=70 y=182 cx=60 cy=12 flags=0x0808 text=
items 33 Röd|Grön|Blå
control 34 list x=160 y=182 cx=60 cy=30 text=
items 34 Äpple|Päron|Plommon
control 36 list x=5 y=212 cx=60 cy=6 flags=0x02000000 text=
items 36 Hela raden
control 40 tab x=5 y=220 cx=200 cy=40 value=1 text=Allmänt,Detaljer,2 0
control 41 label parent=40 x=5 y=5 cx=60 cy=10 text=Stad:
control 42 edit parent=40 x=70 y=5 cx=80 cy=12 flags=0x0408 text=
control 50 groupbox x=5 y=270 cx=200 cy=30 text=
control 51 check x=10 y=275 cx=80 cy=10 text=I gruppen
control 60 frame x=5 y=305 cx=200 cy=2 text=
control 70 box x=5 y=312 cx=200 cy=20 text=
control 71 label parent=70 x=5 y=2 cx=150 cy=10 text=I en låda
control 80 listctrl x=5 y=340 cx=200 cy=48 text=
column 80 width=60 type=0 align=0 text=Namn
column 80 width=30 type=0 align=1 text=Belopp
row 80 Anna|120
row 80 Bo|80
row 80 Cilla|45
control 90 label x=5 y=400 cx=200 cy=10 fg=2 text=Välkommen
control 91 button x=5 y=416 cx=60 cy=14 flags=0x2008 text=Nästa dialog
control 92 button x=70 y=416 cx=60 cy=14 flags=0x2008 text=Nytt fönster
control 93 button x=160 y=416 cx=60 cy=14 flags=0x2008 text=Positioner
control 94 button x=230 y=416 cx=60 cy=14 flags=0x2008 text=Dölj
control 95 button x=5 y=432 cx=60 cy=14 flags=0x2008 text=Serveranrop
control 96 button x=70 y=432 cx=60 cy=14 flags=0x2008 text=Listor

on command 13 settext 15 Hej {12}!
on command 13 title Hej {12}
on command 13 focus 12
on command 13 script window.status='hälsad';
on command 94 hide 24
on command 94 disable 17
on command 94 attr 15 title=hälsning
on command 94 settext 26
on command 23 settext 90 Länkknappen klickades
on command 26 settext 90 Bildknapp: {26.value}
on command 27 settext 90 Radio: Ja
on command 28 settext 90 Radio: Nej
on command 29 settext 90 Nyhetsbrev: {29.value}
on command 33 settext 90 Färg: {33.value}
on command 34 settext 90 Frukt: {34.value}
on command 42 settext 90 Stad: {42}
on select 40 settext 90 Flik: {40.value}
on command 91 load second.d
on command 92 cascade second.d 400 300
on command 93 load abspos.d
on command 95 load tools.d
on command 96 load lists.d
on init dispatch
on broadcast settext 90 Broadcast: {data}
on device 7 settext 90 Enhet: {data}
on flags settext 90 Generiska flaggor: {wp}
