/* Stand-in for Windows' user32.dll (the host's window manager, not rebuilt): the two calls Game.Drag makes return and do nothing. */
int ReleaseCapture(void) { return 1; }

int SendMessage(void *hWnd, int msg, int wParam, int lParam) { return 0; }
