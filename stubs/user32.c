/*
 * Stand-in for the one call the printer's window makes into User32.dll: HideCaret, which
 * hides the text caret of the status box. There is no Windows caret here, so it reports
 * success.
 */
int HideCaret(void *window)
{
    (void)window;
    return 1;
}
