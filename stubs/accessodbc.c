/*
 * Stand-in for the Microsoft Access ODBC driver, which can't be had here. Registered as
 * "Microsoft Access Driver (*.mdb)" in the odbcinst.ini that ODBCSYSINI names, it hands every call
 * on to Debian's SQLite3 ODBC driver, to which it is linked, and changes only the connection
 * string: Dbq= becomes Database=, and NoCreat=1 makes a missing file fail to open. An "mdb" file
 * is then an SQLite database.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <sql.h>
#include <sqlext.h>

typedef SQLRETURN (*driver_connect)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT,
	SQLSMALLINT *, SQLUSMALLINT);

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC aConnection, SQLHWND aWindow, SQLCHAR *anIn, SQLSMALLINT anInLength,
	SQLCHAR *anOut, SQLSMALLINT anOutSize, SQLSMALLINT *anOutLength, SQLUSMALLINT aCompletion)
{
	static driver_connect sqlite;
	char in[4096], out[4200];
	char *dbq;

	if (sqlite == NULL)
		sqlite = (driver_connect) dlsym(dlopen(SQLITE3_ODBC, RTLD_NOW), "SQLDriverConnect");
	snprintf(in, sizeof in, "%.*s", anInLength == SQL_NTS ? (int) strlen((char *) anIn) : anInLength, anIn);
	dbq = strcasestr(in, "Dbq=");
	if (dbq == NULL)
		snprintf(out, sizeof out, "%s;NoCreat=1", in);
	else
		snprintf(out, sizeof out, "%.*sDatabase=%s;NoCreat=1", (int) (dbq - in), in, dbq + 4);
	return sqlite(aConnection, aWindow, (SQLCHAR *) out, SQL_NTS, anOut, anOutSize, anOutLength, aCompletion);
}
