# second.d - the dialog aspmain.d loads; its button goes back.
window flow=1 text=Andra dialogen
control 1 label x=5 y=5 cx=120 cy=10 text=Andra dialogen
control 2 button x=5 y=20 cx=60 cy=14 flags=0x2008 text=Tillbaka
on command 2 load aspmain.d
