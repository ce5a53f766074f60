# lists.d - list controls (columns, paging, sum row, row selection, link rows; a list of 16
# one-row pages) and input types.
window flow=1 text=Listor
control 10 listctrl x=5 y=5 cx=200 cy=64 text=
column 10 width=0 type=0 align=0 text=Nr
column 10 width=60 type=0 align=0 text=Namn
column 10 width=30 type=0 align=1 text=Belopp
column 10 width=40 type=0 align=0 text=Ort
row 10 1|Anna|120|Lund
row 10 2|Bo|80|Malmö
row 10 3|Cilla|45|Umeå
row 10 4|David|10|Kiruna
row 10 5|Eva|200|Visby
row 10 6|Fredrik|35|Gävle
row 10 7|Gun|60|Luleå
row 10 8|Hans|15|Ystad
row 10 9|Ida|90|Borås
row 10 10|Jan|5|Falun
control 20 listctrl x=5 y=80 cx=200 cy=48 flags=0x0800 text=
column 20 width=60 type=0 align=0 text=Välj
row 20 Första
row 20 Andra
row 20 Tredje
control 30 label x=5 y=135 cx=200 cy=10 text=
control 31 button x=5 y=150 cx=60 cy=14 flags=0x2008 text=Visa val
control 32 button x=70 y=150 cx=60 cy=14 flags=0x2008 text=Nya rader
control 33 button x=135 y=150 cx=60 cy=14 flags=0x2008 text=Tillbaka
control 40 label x=5 y=170 cx=60 cy=10 text=Siffror:
control 41 edit x=70 y=170 cx=60 cy=12 flags=0x8 intype=0x0061 text=
control 42 label x=5 y=186 cx=60 cy=10 text=Versaler:
control 43 edit x=70 y=186 cx=60 cy=12 flags=0x8 intype=0x0002 text=
control 44 label x=5 y=202 cx=60 cy=10 text=Högst 10:
control 45 edit x=70 y=202 cx=60 cy=12 flags=0x8 intype=0x00A0 text=
control 50 listctrl x=5 y=220 cx=200 cy=16 text=
column 50 width=30 type=0 align=0 text=Sida
column 50 width=30 type=0 align=1 text=Belopp
row 50 1|1,000
row 50 2|1
row 50 3|1
row 50 4|1
row 50 5|1
row 50 6|1
row 50 7|1
row 50 8|1
row 50 9|1
row 50 10|1
row 50 11|1
row 50 12|1
row 50 13|1
row 50 14|1
row 50 15|1
row 50 16|1

on command 31 settext 30 Markerad rad: {10.value}
on command 20 settext 30 Vald rad: {20.value}
on command 32 rows 10 11|Kim|1|Mora;12|Lo|2|Sala
on command 33 load aspmain.d
