/*
 * Stand-in for ScenarioFileDialogs.dll, the native Windows file dialogs with a comment box that
 * WIN32.cs binds. It draws no window: it is a console dialog that prints what the dialog shows to
 * standard output and reads the user's answers a line at a time from standard input, or from the
 * file named by the environment variable SCENARIO_DIALOGS_INPUT when that is set. Strings are
 * UTF-16 both ways; the owner handle is ignored.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t wchar16;
typedef wchar16 *(*OpenCallBack)(const wchar16 *filename);
typedef void (*OpenResultCallBack)(const wchar16 *str);
typedef int (*TrueFalseCallBack)(const wchar16 *str);

static FILE *input;

/* UTF-16 to UTF-8, in a buffer the caller frees. */
static char *to_utf8(const wchar16 *s)
{
	size_t n = 0, o = 0;
	while (s && s[n]) n++;
	char *r = malloc(4 * n + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) r[o++] = c;
		else if (c < 0x800) { r[o++] = 0xC0 | c >> 6; r[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { r[o++] = 0xE0 | c >> 12; r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
		else { r[o++] = 0xF0 | c >> 18; r[o++] = 0x80 | (c >> 12 & 0x3F); r[o++] = 0x80 | (c >> 6 & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
	}
	r[o] = 0;
	return r;
}

/* UTF-8 to UTF-16, in a buffer the caller frees. */
static wchar16 *to_utf16(const char *s)
{
	size_t n = strlen(s), o = 0;
	wchar16 *r = malloc(2 * (n + 1));
	for (size_t i = 0; i < n;) {
		unsigned char b = s[i];
		uint32_t c;
		int more = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
		c = more ? b & (0x3F >> more) : b;
		for (i++; more-- > 0 && i < n; i++) c = c << 6 | (s[i] & 0x3F);
		if (c >= 0x10000) { c -= 0x10000; r[o++] = 0xD800 + (c >> 10); r[o++] = 0xDC00 + (c & 0x3FF); }
		else r[o++] = c;
	}
	r[o] = 0;
	return r;
}

static void show(const char *label, const wchar16 *text)
{
	char *s = to_utf8(text);
	printf("%s%s\n", label, s);
	fflush(stdout);
	free(s);
}

/* Asks with the prompt and reads one answer; NULL at the end of input. */
static char *ask(const char *prompt)
{
	static char line[4096];
	printf("%s", prompt);
	fflush(stdout);
	if (!fgets(line, sizeof line, input))
		return NULL;
	line[strcspn(line, "\r\n")] = 0;
	return line;
}

static void open_input(void)
{
	const char *name = getenv("SCENARIO_DIALOGS_INPUT");
	input = name ? fopen(name, "r") : stdin;
	if (!input)
		input = stdin;
}

static int close_input(int result)
{
	if (input != stdin)
		fclose(input);
	return result;
}

/* Prints the comment stored in the file, as the dialog's comment box shows it, and returns it. */
static wchar16 *stored_comment(OpenCallBack ocb, const char *header, const wchar16 *file)
{
	wchar16 *comment = ocb(file);
	printf("%s\n", header);
	show("", comment);
	return comment;
}

int showOpenFileDialog(int handle_owner, const wchar16 *commentheader, const wchar16 *initialdir,
	const wchar16 *filter, const wchar16 *defaultExt, OpenCallBack ocb,
	OpenResultCallBack commentReturnCallback, OpenResultCallBack filenamecallback)
{
	char *header = to_utf8(commentheader), *line;
	open_input();
	printf("Open scenario\n");
	/* The filter is "name\0pattern\0...", ended by an empty string. */
	for (const wchar16 *p = filter; p && *p;) {
		const wchar16 *pattern = p;
		while (*pattern++) ;
		show("Files of type: ", p);
		show("  ", pattern);
		for (p = pattern; *p++;) ;
	}
	show("Look in: ", initialdir);
	line = ask("File name: ");
	if (!line || !*line) {
		free(header);
		return close_input(0);
	}
	wchar16 *file = to_utf16(line);
	wchar16 *comment = stored_comment(ocb, header, file);
	filenamecallback(file);
	commentReturnCallback(comment);
	free(comment);
	free(file);
	free(header);
	return close_input(1);
}

int showSaveFileDialog(int handle_owner, const wchar16 *commentToDisplay, const wchar16 *readOnlyWarningText,
	const wchar16 *commentheader, const wchar16 *savecheckboxheader, const wchar16 *editmenubuttonheader,
	const wchar16 *initialdir, const wchar16 *initialFile, const wchar16 *filter, const wchar16 *defaultextension,
	OpenCallBack ocb, OpenResultCallBack commentcallback, OpenResultCallBack filenamecallback,
	OpenResultCallBack savemenubuttoncallback, TrueFalseCallBack okclickedcallback, int checkBoxStartValue)
{
	char *header = to_utf8(commentheader), *checkbox = to_utf8(savecheckboxheader);
	char *edit = to_utf8(editmenubuttonheader), prompt[8192], *line;
	static const wchar16 check[] = { 'c', 'h', 'e', 'c', 'k', 0 }, editnote[] = { 'e', 'd', 'i', 't', 0 };
	int result = 0;
	open_input();
	printf("Save scenario\n%s\n", header);
	show("", commentToDisplay);
	snprintf(prompt, sizeof prompt, "%s [y/n, e = %s]: ", checkbox, edit);
	while ((line = ask("File name: ")) && *line) {
		char *name = strdup(line);
		wchar16 *file = to_utf16(name), *comment, *shown = NULL;
		struct stat st;
		int checked = checkBoxStartValue;
		if (stat(name, &st) == 0) {
			shown = stored_comment(ocb, header, file);
			if (access(name, W_OK) != 0 || !(st.st_mode & 0222)) {
				show("", readOnlyWarningText);
				free(shown);
				free(file);
				free(name);
				continue;
			}
		}
		line = ask("Comment (empty keeps it): ");
		comment = line && *line ? to_utf16(line) : NULL;
		for (;;) {
			printf("%s is %s\n", checkbox, checked ? "checked" : "cleared");
			line = ask(prompt);
			if (line && !strcmp(line, "e"))
				savemenubuttoncallback(editnote);
			else if (line && (!strcmp(line, "y") || !strcmp(line, "n")))
				checked = line[0] == 'y';
			else
				break;
		}
		if (okclickedcallback(file)) {
			if (checked)
				savemenubuttoncallback(check);
			filenamecallback(file);
			commentcallback(comment ? comment : shown ? shown : commentToDisplay);
			result = 1;
		}
		free(comment);
		free(shown);
		free(file);
		free(name);
		if (result)
			break;
	}
	free(header);
	free(checkbox);
	free(edit);
	return close_input(result);
}
