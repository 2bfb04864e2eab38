/*
 * Stand-in for the Windows print spooler (winspool.drv), a host service that isn't here. Mono maps
 * winspool.drv to this library (dllmap in src/App.config). Only the calls Printer.cs makes.
 * A printer is a sub-folder of the folder named by PRINTERS_DIR, named as the printer. In it, the
 * optional file "status" holds the printer's status word (PRINTER_STATUS bits; none: 0, ready) and
 * the optional file "jobs" the queue from the front, one job status word (JOB_STATUS bits) a line.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
	char *folder;
	char *name;
} printer;

/* level 2 printer information, laid out as Printer.PRINTER_STATUS_INFO */
typedef struct
{
	char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
	void *pDevMode;
	char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
	void *pSecurityDescriptor;
	int Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} printer_info_2;

/* level 1 job information, laid out as Printer.PRINT_JOB_INFO */
typedef struct
{
	int JobId;
	char *pPrinterName, *pMachineName, *pUserName, *pDocument, *pDatatype, *pStatus;
	int Status, Priority, Position, TotalPages, PagesPrinted;
	short Submitted[8];
} job_info_1;

/* reads up to aMax decimal words, one a line, from a file of the printer's folder */
static int read_words(printer *aPrinter, const char *aFile, int *someWords, int aMax)
{
	char path[4096];
	FILE *file;
	int count = 0;

	snprintf(path, sizeof path, "%s/%s", aPrinter->folder, aFile);
	if ((file = fopen(path, "r")) == NULL)
		return 0;
	while (count < aMax && fscanf(file, "%d", &someWords[count]) == 1)
		count++;
	fclose(file);
	return count;
}

int OpenPrinter(const char *aName, printer **aHandle, void *aDefault)
{
	const char *printers = getenv("PRINTERS_DIR");
	struct stat info;
	printer *result;

	*aHandle = NULL;
	if (printers == NULL || aName == NULL)
		return 0;
	result = calloc(1, sizeof *result);
	result->name = strdup(aName);
	result->folder = malloc(strlen(printers) + strlen(aName) + 2);
	sprintf(result->folder, "%s/%s", printers, aName);
	if (stat(result->folder, &info) != 0 || !S_ISDIR(info.st_mode))
	{
		free(result->folder);
		free(result->name);
		free(result);
		return 0;
	}
	*aHandle = result;
	return 1;
}

int ClosePrinter(printer *aPrinter)
{
	if (aPrinter == NULL)
		return 0;
	free(aPrinter->folder);
	free(aPrinter->name);
	free(aPrinter);
	return 1;
}

/* a call with too small a buffer only says the size it needs */
int GetPrinterA(printer *aPrinter, int aLevel, unsigned char *aBuffer, int aSize, int *aNeeded)
{
	printer_info_2 *info = (printer_info_2 *) aBuffer;

	*aNeeded = 0;
	if (aPrinter == NULL || aLevel != 2)
		return 0;
	*aNeeded = sizeof *info + strlen(aPrinter->name) + 1;
	if (aBuffer == NULL || aSize < *aNeeded)
		return 0;
	memset(info, 0, sizeof *info);
	info->pPrinterName = strcpy((char *) (info + 1), aPrinter->name);
	read_words(aPrinter, "status", &info->Status, 1);
	return 1;
}

int EnumJobs(printer *aPrinter, int aFirstJob, int aCount, int aLevel, unsigned char *aBuffer, int aSize,
	int *aNeeded, int *aReturned)
{
	job_info_1 *jobs = (job_info_1 *) aBuffer;
	int *status;
	int count, i;

	*aNeeded = 0;
	*aReturned = 0;
	if (aPrinter == NULL || aLevel != 1 || aFirstJob < 0 || aCount <= 0)
		return 0;
	status = calloc(aFirstJob + aCount, sizeof *status);
	count = read_words(aPrinter, "jobs", status, aFirstJob + aCount) - aFirstJob;
	if (count < 0)
		count = 0;
	*aNeeded = count * sizeof *jobs;
	if (aBuffer == NULL || aSize < *aNeeded)
	{
		free(status);
		return count == 0;
	}
	memset(jobs, 0, *aNeeded);
	for (i = 0; i < count; i++)
	{
		jobs[i].JobId = aFirstJob + i + 1;
		jobs[i].Status = status[aFirstJob + i];
	}
	*aReturned = count;
	free(status);
	return 1;
}
