/* Stand-in for MessageBox.dll, the info box that u_infobox (002 Classes.cs) opens and closes.
 * Built with gcc into libMessageBox.so. OpenBox shows the message: it keeps the animation file
 * and the text, one line each, in $MESSAGEBOX_FILE (or MessageBox.txt in the working folder), and
 * DelBox closes the box by removing that file. Both answer 1. */
#include <stdio.h>
#include <stdlib.h>

static const char *box_path(void)
{
    const char *path = getenv("MESSAGEBOX_FILE");
    return path && *path ? path : "MessageBox.txt";
}

int OpenBox(const char *file, const char *msg)
{
    FILE *f = fopen(box_path(), "w");
    if (!f) return 0;
    fprintf(f, "%s\n%s\n", file ? file : "", msg ? msg : "");
    fclose(f);
    return 1;
}

int DelBox(void)
{
    remove(box_path());
    return 1;
}
