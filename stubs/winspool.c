/*
 * Stand-in for the Windows print spooler (winspool.Drv) on Linux, built as
 * libwinspool.Drv.so so that RawPrinterHelper's DllImport("winspool.Drv") finds it.
 * It is not the spooler: a printer is an existing file or device named by its path
 * (a USB TM-T88IV is such a device file, e.g. /dev/usb/lp0), and a job's bytes are
 * appended to it as they come. Only the seven entry points RawPrinterHelper imports.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <unistd.h>

#define MAX_PRINTERS 16

/* Open printers; a handle is an id that is never given out again, so a closed
   handle stays unknown. */
static struct { intptr_t id; int fd; } printers[MAX_PRINTERS];
static intptr_t last_id = 0;

static int find_printer(void *hPrinter)
{
	for (int i = 0; i < MAX_PRINTERS; i++)
		if (hPrinter != NULL && printers[i].id == (intptr_t)hPrinter)
			return i;
	errno = EBADF;
	return -1;
}

int OpenPrinterA(const char *pPrinterName, void **phPrinter, void *pDefault)
{
	(void)pDefault;
	*phPrinter = NULL;
	if (pPrinterName == NULL) {
		errno = ENOENT;
		return 0;
	}
	int slot = -1;
	for (int i = 0; i < MAX_PRINTERS && slot < 0; i++)
		if (printers[i].id == 0)
			slot = i;
	if (slot < 0) {
		errno = EMFILE;
		return 0;
	}
	int fd = open(pPrinterName, O_WRONLY | O_APPEND);
	if (fd < 0)
		return 0;
	printers[slot].id = ++last_id;
	printers[slot].fd = fd;
	*phPrinter = (void *)printers[slot].id;
	return 1;
}

int ClosePrinter(void *hPrinter)
{
	int slot = find_printer(hPrinter);
	if (slot < 0)
		return 0;
	int rc = close(printers[slot].fd);
	printers[slot].id = 0;
	return rc == 0;
}

int StartDocPrinterA(void *hPrinter, int Level, void *pDocInfo)
{
	(void)Level;
	(void)pDocInfo;
	return find_printer(hPrinter) >= 0;
}

int EndDocPrinter(void *hPrinter) { return find_printer(hPrinter) >= 0; }

int StartPagePrinter(void *hPrinter) { return find_printer(hPrinter) >= 0; }

int EndPagePrinter(void *hPrinter) { return find_printer(hPrinter) >= 0; }

/* pBuf holds the job's text as UTF-8 (the runtime's "ANSI" on Linux) and dwCount counts
   its UTF-16 characters: each is written as the one byte it stands for, as the Windows
   ANSI code page gives, or '?' where it has none. NULs are data, not an end. */
int WritePrinter(void *hPrinter, const unsigned char *pBuf, int dwCount, int *pcWritten)
{
	*pcWritten = 0;
	int slot = find_printer(hPrinter);
	if (slot < 0)
		return 0;
	unsigned char *out = malloc(dwCount > 0 ? dwCount : 1);
	if (out == NULL) {
		errno = ENOMEM;
		return 0;
	}
	int n = 0;
	const unsigned char *p = pBuf;
	while (n < dwCount) {
		unsigned int c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more > 0)
			c &= 0x3F >> more;
		for (int k = 0; k < more; k++)
			c = (c << 6) | (*p++ & 0x3F);
		if (more == 3 && n + 1 < dwCount)
			out[n++] = '?'; /* a surrogate pair is two characters */
		out[n++] = c < 256 ? (unsigned char)c : '?';
	}
	int done = 0;
	while (done < n) {
		ssize_t w = write(printers[slot].fd, out + done, n - done);
		if (w < 0) {
			int err = errno;
			free(out);
			*pcWritten = done;
			errno = err;
			return 0;
		}
		done += (int)w;
	}
	free(out);
	*pcWritten = done;
	return 1;
}
