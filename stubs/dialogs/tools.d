# tools.d - the server calls the browser side during an event: message box, frames, timer,
# parameters, files, shut down and errors.
window flow=1 text=Serveranrop
control 1 label x=5 y=5 cx=200 cy=10 font=0 text=Serveranrop
control 2 label x=5 y=20 cx=200 cy=10 text=
control 3 label x=5 y=35 cx=40 cy=10 text=Text:
control 4 edit x=50 y=35 cx=100 cy=12 flags=0x8 text=
control 5 label x=5 y=50 cx=40 cy=10 text=Fil:
control 6 edit x=50 y=50 cx=100 cy=12 flags=0x1000 text=
control 7 label x=5 y=65 cx=40 cy=10 text=Timer:
control 8 label x=50 y=65 cx=40 cy=10 text=0
control 10 button x=5 y=80 cx=60 cy=14 flags=0x2008 text=Fråga
control 11 button x=70 y=80 cx=60 cy=14 flags=0x2008 text=Ramar
control 12 button x=135 y=80 cx=60 cy=14 flags=0x2008 text=Ramkommando
control 13 button x=200 y=80 cx=60 cy=14 flags=0x2008 text=Starta timer
control 14 button x=265 y=80 cx=60 cy=14 flags=0x2008 text=Stoppa timer
control 15 button x=5 y=96 cx=60 cy=14 flags=0x2008 text=Parametrar
control 16 button x=70 y=96 cx=60 cy=14 flags=0x2008 text=Bredd 300
control 17 button x=135 y=96 cx=60 cy=14 flags=0x2008 text=Stor text
control 18 button x=200 y=96 cx=60 cy=14 flags=0x2008 text=Skriv fil
control 19 button x=265 y=96 cx=60 cy=14 flags=0x2008 text=Läs fil
control 20 button x=5 y=112 cx=60 cy=14 flags=0x2008 text=Ladda upp
control 21 button x=70 y=112 cx=60 cy=14 flags=0x2008 text=Avsluta
control 22 button x=135 y=112 cx=60 cy=14 flags=0x2008 text=Systemfel
control 23 button x=200 y=112 cx=60 cy=14 flags=0x2008 text=Felsvar
control 24 button x=265 y=112 cx=60 cy=14 flags=0x2008 text=Sluta
control 30 button x=5 y=128 cx=60 cy=14 flags=0x2008 text=Tillbaka

on command 10 msgbox yesno Vill du fortsätta?
on command 10 settext 2 Svar: {reply}
on command 10 stopunless yes
on command 10 settext 1 Du fortsatte
on command 11 frame T 60 frametop.d
on command 11 frame L 150 second.d
on command 11 settext 2 Ramar satta
on command 12 framecmd L quararix.aspx?dlg=abspos.d
on command 13 settimer 1000
on command 13 settext 2 Timer startad
on command 14 killtimer
on command 14 settext 2 Timer stoppad
on timer inc 8
on framecmd 1 settext 2 Ramkommando 1 kördes
on command 15 getparam 2 size
on command 15 getparam 8 ver
on command 15 getparam 3 dlg
on command 15 getparam 5 KR4
on command 16 setparam width 300
on command 16 getparam 2 curwidth
on command 17 setparam fontsize 120
on command 17 settext 2 Större text
on command 18 putfile tmp\ut.txt {4}
on command 18 settext 2 Skrev tmp\ut.txt
on command 19 getfile 2 tmp\ut.txt
on command 20 settext 2 Sparad: {6}
on command 21 shutdown
on command 22 serverinf 12 34 56
on command 23 syserror Databasen svarar inte
on command 24 quit
on command 30 load aspmain.d
