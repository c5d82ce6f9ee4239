/* Stand-in for the app's iOS native plugin (the "__Internal" functions Native.cs imports): the keychain
 * is a file (<folder>/keychain.txt, one "key<TAB>value" line each, tab/newline/backslash escaped), so it
 * outlives a restart; StoreKit answers unpaid; alerts and share print. Functions named _StandIn* are
 * stand-in only. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define STORE_BUSY 0
#define STORE_PURCHASED 1
#define STORE_RESTORED 2
#define STORE_FAILED 3
#define STORE_NOTHING_RESTORED 4

static char folder[4096];
static char *lastValue;
static size_t lastLength;
static int storeStep;          /* 0 idle, 1 first poll due (busy), 2 final answer due */
static int storeFinal;
static int storeAnswer = -1;   /* set by a test: what the next answer is */
static int alertCount;

static const char *Folder(void)
{
	if (!folder[0]) {
		const char *env = getenv("UNITY_PERSISTENT_DATA_PATH");
		snprintf(folder, sizeof folder, "%s", env && *env ? env : "./save/persistent");
	}
	return folder;
}

void _StandInSetDataFolder(const char *path) { snprintf(folder, sizeof folder, "%s", path ? path : ""); }
void _StandInSetStoreAnswer(int status) { storeAnswer = status; }
int _StandInAlertCount(void) { return alertCount; }

static FILE *OpenKeychain(const char *mode)
{
	char path[4200];
	if (*mode == 'w') { /* the folder and its parents are created if missing */
		snprintf(path, sizeof path, "%s", Folder());
		for (char *p = path + 1; *p; p++)
			if (*p == '/') { *p = 0; mkdir(path, 0755); *p = '/'; }
		mkdir(path, 0755);
	}
	snprintf(path, sizeof path, "%s/keychain.txt", Folder());
	return fopen(path, mode);
}

static void WriteEscaped(FILE *f, const char *s)
{
	for (; *s; s++)
		if (*s == '\t') fputs("\\t", f);
		else if (*s == '\n') fputs("\\n", f);
		else if (*s == '\\') fputs("\\\\", f);
		else fputc(*s, f);
}

/* Unescapes s in place and returns its new length. */
static size_t Unescape(char *s)
{
	char *out = s;
	for (char *in = s; *in; in++) {
		if (*in == '\\' && in[1]) { in++; *out++ = *in == 't' ? '\t' : *in == 'n' ? '\n' : *in; }
		else *out++ = *in;
	}
	*out = 0;
	return out - s;
}

/* Splits a keychain line into its unescaped key and (escaped) value; 0 if it has no tab. */
static int SplitLine(char *line, char **value)
{
	char *tab = strchr(line, '\t');
	if (!tab) return 0;
	*tab = 0;
	*value = tab + 1;
	(*value)[strcspn(*value, "\n")] = 0;
	Unescape(line);
	return 1;
}

/* The byte length of the value stored under key (0 if none); the value is kept for _GetKeychainObject. */
unsigned long long _GetKeychainObjectLength(const char *key)
{
	free(lastValue);
	lastValue = NULL;
	lastLength = 0;
	FILE *f = OpenKeychain("r");
	if (!f) return 0;
	char *line = NULL, *value;
	size_t size = 0;
	while (getline(&line, &size, f) > 0)
		if (SplitLine(line, &value) && strcmp(line, key) == 0) {
			free(lastValue);
			lastLength = Unescape(value);
			lastValue = strdup(value);
		}
	free(line);
	fclose(f);
	return lastLength;
}

void _GetKeychainObject(void *outData)
{
	if (lastValue) memcpy(outData, lastValue, lastLength);
}

void _SetKeychainObject(const char *key, const char *value)
{
	/* Keeps the other keys' lines, then writes this key's line last. */
	char *kept = NULL, *line = NULL, *rest;
	size_t keptSize = 0, size = 0;
	FILE *mem = open_memstream(&kept, &keptSize), *f = OpenKeychain("r");
	if (f) {
		while (getline(&line, &size, f) > 0) {
			char *copy = strdup(line);
			if (SplitLine(copy, &rest) && strcmp(copy, key) != 0) fputs(line, mem);
			free(copy);
		}
		fclose(f);
	}
	free(line);
	fclose(mem);
	f = OpenKeychain("w");
	if (f) {
		fputs(kept, f);
		WriteEscaped(f, key);
		fputc('\t', f);
		WriteEscaped(f, value ? value : "");
		fputc('\n', f);
		fclose(f);
	}
	free(kept);
}

void _StartStorekit(void) { printf("StoreKit: start\n"); fflush(stdout); }

void _GetProducts(const char **productIds, int count)
{
	printf("StoreKit: products");
	for (int i = 0; i < count; i++) printf(" %s", productIds[i]);
	printf("\n");
	fflush(stdout);
}

/* Busy on the first poll after a request, then the request's answer (or the one a test set), then busy. */
int _PollStorekit(void)
{
	if (storeStep == 1) { storeStep = 2; return STORE_BUSY; }
	if (storeStep == 2 || storeAnswer >= 0) {
		int status = storeAnswer >= 0 ? storeAnswer : storeFinal;
		storeStep = 0;
		storeAnswer = -1;
		return status;
	}
	return STORE_BUSY;
}

int _PurchaseProduct(const char *productId)
{
	printf("StoreKit: purchase %s\n", productId);
	fflush(stdout);
	storeStep = 1;
	storeFinal = STORE_FAILED;
	return 1;
}

void _Restore(void)
{
	printf("StoreKit: restore\n");
	fflush(stdout);
	storeStep = 1;
	storeFinal = STORE_NOTHING_RESTORED;
}

void _ShowSimpleAlert(const char *text)
{
	alertCount++;
	printf("Alert: %s\n", text);
	fflush(stdout);
}

void _Share(void) { printf("Share\n"); fflush(stdout); }
