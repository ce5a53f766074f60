# frametop.d - shown in the top frame that tools.d opens; its link runs frame command 1 of the
# dialog in the main frame.
window flow=1 text=Ram
control 1 label x=5 y=5 cx=200 cy=10 flags=0x4000000 text=<a href="javascript:top.frames['M'].FrameCmd(1)">Kör ramkommando 1</a>
