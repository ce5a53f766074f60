# asppda.d - the start dialog of small devices (PDA): aspmain.d loads it when the browser side
# names it.
window flow=1 text=QUARARIX PDA
control 1 label x=5 y=5 cx=100 cy=10 text=QUARARIX för handdator
control 2 date x=5 y=20 cx=60 cy=12 text=261213
control 3 listctrl x=5 y=36 cx=100 cy=32 text=
column 3 width=60 type=0 align=0 text=Namn
column 3 width=30 type=0 align=1 text=Antal
row 3 Anna|1
row 3 Bo|2
row 3 Cilla|3
row 3 David|4
row 3 Eva|5
control 4 label x=5 y=75 cx=100 cy=10 text=
control 5 button x=5 y=90 cx=50 cy=14 flags=0x2008 text=Datum
on command 5 settext 4 Datum: {2}
