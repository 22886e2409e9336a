/* Stand-in for MWGateway.dll, the SMS platform's native client library, which can't be had here.
 * ./run builds it with gcc into libMWGateway.so, where Mono's DllImport("MWGateway.dll") finds it.
 * It exports only the calls the service makes. Each call is one request and one answer over the
 * TCP connection that MongateConnect opened to the platform (stubs/smsplatform.py): a line with the
 * payload's length, then the payload, its fields separated by NUL bytes; an answer's first field is
 * the return code. A broken connection answers -102, on which the callers log in again. */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAXCONN 256
#define RECLEN 255
#define SNLEN 50
#define MOBILEN 17000
#define EXLEN 128000

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int handles[MAXCONN], fds[MAXCONN], next_handle = 1;

static int slot_of(int sock)
{
	for (int i = 0; i < MAXCONN; i++)
		if (sock > 0 && handles[i] == sock)
			return i;
	return -1;
}

static char *exchange(int fd, int n, const char **fields, size_t *len)
{
	size_t total = 0;
	for (int i = 0; i < n; i++)
		total += strlen(fields[i] ? fields[i] : "") + 1;
	char *req = malloc(total + 24), *p;
	int head = sprintf(req, "%zu\n", total - 1);
	p = req + head;
	for (int i = 0; i < n; i++)
		p = stpcpy(p, fields[i] ? fields[i] : "") + 1;
	size_t left = head + total - 1;
	for (p = req; left > 0;) {
		ssize_t k = send(fd, p, left, MSG_NOSIGNAL);
		if (k <= 0)
			break;
		p += k;
		left -= k;
	}
	free(req);
	if (left > 0)
		return NULL;
	size_t want = 0;
	char c;
	for (;;) {
		if (recv(fd, &c, 1, 0) != 1)
			return NULL;
		if (c == '\n')
			break;
		want = want * 10 + (c - '0');
	}
	char *ans = malloc(want + 1);
	for (size_t got = 0; got < want;) {
		ssize_t k = recv(fd, ans + got, want - got, 0);
		if (k <= 0) {
			free(ans);
			return NULL;
		}
		got += k;
	}
	ans[want] = 0;
	*len = want;
	return ans;
}

/* Sends one request on a connection and returns the answer's code; *ans holds the whole answer. */
static int call(int sock, int n, const char **req, char **ans, size_t *len)
{
	pthread_mutex_lock(&lock);
	int i = slot_of(sock), ret = -102;
	*ans = NULL;
	if (i >= 0) {
		*ans = exchange(fds[i], n, req, len);
		if (*ans == NULL) {
			close(fds[i]);
			handles[i] = 0;
		} else
			ret = atoi(*ans);
	}
	pthread_mutex_unlock(&lock);
	return ret;
}

/* The field after *pos in an answer, or NULL past its end. */
static const char *field(const char *ans, size_t len, size_t *pos)
{
	*pos += strlen(ans + *pos) + 1;
	return *pos < len ? ans + *pos : NULL;
}

static void copy(char *dst, const char *src, size_t size)
{
	size_t l = src ? strlen(src) : 0;
	if (l >= size)
		l = size - 1;
	memcpy(dst, src ? src : "", l);
	dst[l] = 0;
}

static int simple(int sock, int n, const char **req)
{
	char *ans;
	size_t len;
	int ret = call(sock, n, req, &ans, &len);
	free(ans);
	return ret;
}

int MongateConnect(const char *ip, int port, const char *account, const char *pwd)
{
	struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(port) };
	if (ip == NULL || inet_pton(AF_INET, ip, &addr.sin_addr) != 1)
		return -199;
	int fd = socket(AF_INET, SOCK_STREAM, 0);
	if (fd < 0)
		return -198;
	if (connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
		close(fd);
		return -197;
	}
	const char *req[] = { "LOGIN", account, pwd };
	size_t len;
	pthread_mutex_lock(&lock);
	char *ans = exchange(fd, 3, req, &len);
	int ret = ans ? atoi(ans) : -195, i;
	for (i = 0; i < MAXCONN && handles[i] != 0; i++)
		;
	if (ret > 0 && i < MAXCONN) {
		handles[i] = ret = next_handle++;
		fds[i] = fd;
	} else {
		close(fd);
		if (ret > 0)
			ret = -198;
	}
	pthread_mutex_unlock(&lock);
	free(ans);
	return ret;
}

void MongateDisconnect(int sock)
{
	pthread_mutex_lock(&lock);
	int i = slot_of(sock);
	if (i >= 0) {
		close(fds[i]);
		handles[i] = 0;
	}
	pthread_mutex_unlock(&lock);
}

int MongateQueryBalance(int sock)
{
	const char *req[] = { "BALANCE" };
	return simple(sock, 1, req);
}

int MongateQueryUsed(int sock)
{
	const char *req[] = { "USED" };
	return simple(sock, 1, req);
}

int MongateChangePwd(int sock, const char *account, const char *oldpwd, const char *newpwd)
{
	const char *req[] = { "CHANGEPWD", account, oldpwd, newpwd };
	return simple(sock, 4, req);
}

int MongateRecharge(int sock, const char *cardno, const char *cardpwd)
{
	const char *req[] = { "RECHARGE", cardno, cardpwd };
	return simple(sock, 3, req);
}

/* kind: "single", "cs", "long" or "vas"; the answer holds the message id, then the valid and invalid mobiles. */
static int send_sms(int sock, const char *kind, const char *mobis, const char *msg, int count,
		    const char *subport, char *sn, char *valid, char *invalid)
{
	char num[16], *ans;
	size_t len, pos = 0;
	snprintf(num, sizeof num, "%d", count);
	const char *req[] = { "SEND", kind, mobis, num, subport, msg };
	int ret = call(sock, 6, req, &ans, &len);
	if (ret > 0) {
		const char *id = field(ans, len, &pos), *ok = field(ans, len, &pos), *bad = field(ans, len, &pos);
		if (sn)
			copy(sn, id, SNLEN);
		if (valid)
			copy(valid, ok, MOBILEN);
		if (invalid)
			copy(invalid, bad, MOBILEN);
	}
	free(ans);
	return ret;
}

int MongateSendSms(int sock, const char *mobi, const char *msg)
{
	return send_sms(sock, "single", mobi, msg, 1, "*", NULL, NULL, NULL);
}

int MongateCsSendSms(int sock, const char *mobis, const char *msg, int count, char *sn)
{
	return send_sms(sock, "cs", mobis, msg, count, "*", sn, NULL, NULL);
}

int MongateCsSPSendSms(int sock, const char *mobis, const char *msg, int count, const char *subport, char *sn)
{
	return send_sms(sock, "cs", mobis, msg, count, subport, sn, NULL, NULL);
}

int MongateCsSPSendSmsEx(int sock, const char *mobis, const char *msg, int count, const char *subport,
			 char *sn, char *valid, char *invalid)
{
	return send_sms(sock, "cs", mobis, msg, count, subport, sn, valid, invalid);
}

int MongateCsSPSendSmsNew(int sock, const char *mobis, const char *msg, int count, const char *subport, char *sn)
{
	return send_sms(sock, "long", mobis, msg, count, subport, sn, NULL, NULL);
}

int MongateVasSendSms(int sock, const char *feecode, const char *serviceno, const char *opercode,
		      const char *matchno, const char *mobis, const char *msg, int count)
{
	return send_sms(sock, "vas", mobis, msg, count, serviceno, NULL, NULL, NULL);
}

/* Fetches the waiting records of one queue ("cs", "vas" or "report"): each into its own 255 bytes
 * of buf, or, with sep, all into one string separated by sep. */
static int fetch(int sock, const char *queue, char *buf, char sep)
{
	const char *req[] = { "FETCH", queue }, *rec;
	char *ans, *p = buf;
	size_t len, pos = 0;
	int ret = call(sock, 2, req, &ans, &len);
	for (int n = 0; n < ret && (rec = field(ans, len, &pos)) != NULL; n++) {
		if (!sep)
			copy(buf + n * RECLEN, rec, RECLEN);
		else if ((size_t)(p - buf) + strlen(rec) + 2 < EXLEN) {
			if (n)
				*p++ = sep;
			p += sprintf(p, "%s", rec);
		}
	}
	free(ans);
	return ret;
}

int MongateCsGetSms(int sock, char *buf)
{
	return fetch(sock, "cs", buf, 0);
}

int MongateVasGetSms(int sock, char *buf)
{
	return fetch(sock, "vas", buf, 0);
}

int MongateCsGetStatusReport(int sock, char *buf)
{
	return fetch(sock, "report", buf, 0);
}

int MongateCsGetStatusReportEx(int sock, char *buf)
{
	return fetch(sock, "report", buf, ';');
}
