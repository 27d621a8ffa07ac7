/* Stand-in for the Art-Net node library that the Art-Net plug-in (001, ArtNetWrapper) calls: a
 * libartnet-style API with the Art-Net 4 extras, holding exactly the functions the plug-in calls.
 * A node sends and receives real Art-Net packets on UDP 6454 of the IP address it is made for:
 * ArtDmx (sent from its input ports, received on its output ports), ArtPoll (sent; answered with an
 * ArtPollReply; the replies of others tell which peer takes which universe) and ArtSync (sent).
 * ArtDmx goes to the peers that asked for its universe while they are no more than the broadcast
 * limit, else (limit 0: always) to the directed broadcast address of the node's interface
 * (127.255.255.255 on loopback). Joined nodes share the socket of their master. */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/select.h>
#include <sys/socket.h>
#include <unistd.h>

#define ARTNET_PORT 6454
#define PORTS 4
#define MAX_PEERS 64
#define MAX_JOINED 16

enum { ARTNET_EOK = 0, ARTNET_ENET = -1, ARTNET_EMEM = -2, ARTNET_EARG = -3, ARTNET_ESTATE = -4, ARTNET_EACTION = -5 };
enum { ARTNET_SRV = 0, ARTNET_RAW = 5 };
enum { ENABLE_INPUT = 0x40, ENABLE_OUTPUT = 0x80 };
enum { PORT_INPUT = 1, PORT_OUTPUT = 2 };
enum { OP_POLL = 0x2000, OP_POLLREPLY = 0x2100, OP_DMX = 0x5000, OP_SYNC = 0x5200 };

typedef int (*dmx_handler)(void *node, int port, void *data);

/* a peer known from its ArtPollReply: address and the universes its output ports take */
typedef struct { struct in_addr ip; int bindindex, count; uint16_t universes[PORTS]; } peer_t;

typedef struct node {
	struct in_addr ip, bcast;
	int sd, running, type, bcast_limit, receive_local, net_addr_support, bindindex;
	struct node *master, *joined[MAX_JOINED];
	int joined_count;
	dmx_handler handler;
	void *handler_data;
	uint8_t esta_hi, esta_lo, oem_hi, oem_lo, net, subnet;
	char short_name[18], long_name[64];
	uint8_t port_type[PORTS], in_addr[PORTS], out_addr[PORTS], seq[PORTS];
	uint8_t rx[PORTS][512];
	int rx_len[PORTS];
	peer_t peers[MAX_PEERS]; /* kept by the master for its group */
	int peer_count;
} node_t;

static pthread_mutex_t peer_lock = PTHREAD_MUTEX_INITIALIZER;
static char error_text[256] = "no error";

static int fail(int code, const char *text)
{
	snprintf(error_text, sizeof(error_text), "%s", text);
	return code;
}

static node_t *group(node_t *n) { return n->master ? n->master : n; }
static int sock(node_t *n) { return group(n)->sd; }

static uint16_t universe(node_t *n, uint8_t net, uint8_t sub, uint8_t uni)
{
	return (uint16_t)(((n->net_addr_support ? net & 0x7f : 0) << 8) | ((sub & 0x0f) << 4) | (uni & 0x0f));
}

static int header(uint8_t *p, int opcode)
{
	memcpy(p, "Art-Net", 8);
	p[8] = opcode & 0xff;
	p[9] = opcode >> 8;
	p[10] = 0;
	p[11] = 14; /* protocol version */
	return 12;
}

static int send_to(node_t *n, struct in_addr ip, int port, const uint8_t *p, int len)
{
	struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr = ip };
	if (sock(n) < 0)
		return fail(ARTNET_ESTATE, "node not started");
	if (sendto(sock(n), p, len, 0, (struct sockaddr *)&to, sizeof(to)) != len)
		return fail(ARTNET_ENET, "sendto failed");
	return ARTNET_EOK;
}

static int send_universe(node_t *n, uint16_t uni, int physical, uint8_t seq, int len, const uint8_t *data)
{
	uint8_t p[18 + 512];
	struct in_addr to[MAX_PEERS];
	node_t *g = group(n);
	int i, j, count = 0, ret = ARTNET_EOK;
	if (len < 2 || len > 512 || !data)
		return fail(ARTNET_EARG, "DMX length must be 2 to 512");
	header(p, OP_DMX);
	p[12] = seq;
	p[13] = (uint8_t)physical;
	p[14] = uni & 0xff;
	p[15] = uni >> 8;
	memcpy(p + 18, data, len);
	if (len & 1)
		p[18 + len++] = 0; /* Art-Net lengths are even */
	p[16] = len >> 8;
	p[17] = len & 0xff;
	pthread_mutex_lock(&peer_lock);
	for (i = 0; i < g->peer_count; i++)
		for (j = 0; j < g->peers[i].count; j++)
			if (g->peers[i].universes[j] == uni) {
				to[count++] = g->peers[i].ip;
				break;
			}
	pthread_mutex_unlock(&peer_lock);
	if (count == 0 || n->bcast_limit == 0 || count > n->bcast_limit)
		return send_to(n, n->bcast, ARTNET_PORT, p, 18 + len);
	for (i = 0; i < count; i++)
		if (send_to(n, to[i], ARTNET_PORT, p, 18 + len) != ARTNET_EOK)
			ret = ARTNET_ENET;
	return ret;
}

static void send_poll_reply(node_t *n, struct sockaddr_in *to)
{
	uint8_t p[239] = { 0 };
	int i;
	header(p, OP_POLLREPLY);
	memcpy(p + 10, &n->ip, 4);
	p[14] = ARTNET_PORT & 0xff;
	p[15] = ARTNET_PORT >> 8;
	p[18] = n->net_addr_support ? n->net & 0x7f : 0;
	p[19] = n->subnet & 0x0f;
	p[20] = n->oem_hi;
	p[21] = n->oem_lo;
	p[24] = n->esta_lo;
	p[25] = n->esta_hi;
	memcpy(p + 26, n->short_name, sizeof(n->short_name));
	memcpy(p + 44, n->long_name, sizeof(n->long_name));
	p[173] = PORTS;
	for (i = 0; i < PORTS; i++) {
		p[174 + i] = n->port_type[i];
		p[186 + i] = n->in_addr[i] & 0x0f;
		p[190 + i] = n->out_addr[i] & 0x0f;
	}
	p[200] = n->type == ARTNET_SRV ? 1 : 0; /* style: controller or node */
	memcpy(p + 207, &group(n)->ip, 4);
	p[211] = (uint8_t)n->bindindex;
	p[212] = n->net_addr_support ? 0x08 : 0; /* 15-bit port addresses */
	sendto(sock(n), p, sizeof(p), 0, (struct sockaddr *)to, sizeof(*to));
}

static void learn_peer(node_t *master, const uint8_t *p, int len)
{
	int i, slot, ports;
	struct in_addr ip;
	peer_t *peers = master->peers;
	if (len < 212)
		return;
	memcpy(&ip, p + 10, 4);
	pthread_mutex_lock(&peer_lock);
	for (slot = 0; slot < master->peer_count; slot++)
		if (peers[slot].ip.s_addr == ip.s_addr && peers[slot].bindindex == p[211])
			break;
	if (slot == MAX_PEERS) {
		pthread_mutex_unlock(&peer_lock);
		return;
	}
	if (slot == master->peer_count)
		master->peer_count++;
	peers[slot].ip = ip;
	peers[slot].bindindex = p[211];
	peers[slot].count = 0;
	ports = p[173] < PORTS ? p[173] : PORTS;
	for (i = 0; i < ports; i++)
		if (p[174 + i] & ENABLE_OUTPUT)
			peers[slot].universes[peers[slot].count++] = (uint16_t)(((p[18] & 0x7f) << 8) | ((p[19] & 0x0f) << 4) | (p[190 + i] & 0x0f));
	pthread_mutex_unlock(&peer_lock);
}

/* hands an ArtDmx to every output port of the group that takes its universe */
static void receive_dmx(node_t *master, const uint8_t *p, int len)
{
	int i, k, dlen;
	uint16_t uni;
	if (len < 20)
		return;
	uni = (uint16_t)(p[14] | ((p[15] & 0x7f) << 8));
	dlen = (p[16] << 8) | p[17];
	if (dlen > len - 18)
		dlen = len - 18;
	if (dlen > 512)
		dlen = 512;
	for (k = -1; k < master->joined_count; k++) {
		node_t *n = k < 0 ? master : master->joined[k];
		for (i = 0; i < PORTS; i++)
			if ((n->port_type[i] & ENABLE_OUTPUT) && universe(n, n->net, n->subnet, n->out_addr[i]) == uni) {
				memcpy(n->rx[i], p + 18, dlen);
				n->rx_len[i] = dlen;
				if (n->handler)
					n->handler(n, i, n->handler_data);
			}
	}
}

void *artnet_new(const char *ip, int verbose)
{
	struct ifaddrs *ifs, *i;
	node_t *n;
	struct in_addr addr;
	int found = 0;
	if (!ip || inet_pton(AF_INET, ip, &addr) != 1)
		return fail(ARTNET_EARG, "invalid IP address"), NULL;
	if (getifaddrs(&ifs) != 0)
		return fail(ARTNET_ENET, "getifaddrs failed"), NULL;
	if (!(n = calloc(1, sizeof(node_t))))
		return freeifaddrs(ifs), fail(ARTNET_EMEM, "out of memory"), NULL;
	for (i = ifs; i && !found; i = i->ifa_next)
		if (i->ifa_addr && i->ifa_addr->sa_family == AF_INET && ((struct sockaddr_in *)i->ifa_addr)->sin_addr.s_addr == addr.s_addr) {
			found = 1;
			if ((i->ifa_flags & IFF_BROADCAST) && i->ifa_broadaddr)
				n->bcast = ((struct sockaddr_in *)i->ifa_broadaddr)->sin_addr;
			else
				n->bcast.s_addr = addr.s_addr | ~((struct sockaddr_in *)i->ifa_netmask)->sin_addr.s_addr;
		}
	freeifaddrs(ifs);
	if (!found)
		return free(n), fail(ARTNET_ENET, "no interface has this IP address"), NULL;
	n->ip = addr;
	n->sd = -1;
	n->receive_local = 0;
	return n;
}

int artnet_set_dmx_handler(node_t *n, dmx_handler h, void *data)
{
	if (!n)
		return fail(ARTNET_EARG, "no node");
	n->handler = h;
	n->handler_data = data;
	return ARTNET_EOK;
}

int artnet_setesta(node_t *n, int hi, int lo) { if (!n) return ARTNET_EARG; n->esta_hi = hi; n->esta_lo = lo; return ARTNET_EOK; }
int artnet_setoem(node_t *n, int hi, int lo) { if (!n) return ARTNET_EARG; n->oem_hi = hi; n->oem_lo = lo; return ARTNET_EOK; }
int artnet_set_net_addr_support(node_t *n, int on) { if (!n) return ARTNET_EARG; n->net_addr_support = on; return ARTNET_EOK; }
int artnet_set_bcast_limit(node_t *n, int limit) { if (!n) return ARTNET_EARG; n->bcast_limit = limit; return ARTNET_EOK; }
int artnet_set_receive_local(node_t *n, int on) { if (!n) return ARTNET_EARG; n->receive_local = on; return ARTNET_EOK; }
int artnet_set_net_addr(node_t *n, uint8_t net) { if (!n || net > 127) return fail(ARTNET_EARG, "net out of range"); n->net = net; return ARTNET_EOK; }
int artnet_set_subnet_addr(node_t *n, uint8_t sub) { if (!n || sub > 15) return fail(ARTNET_EARG, "subnet out of range"); n->subnet = sub; return ARTNET_EOK; }
int artnet_set_bindindex(node_t *n, int index) { if (!n || index < 1 || index > 255) return fail(ARTNET_EARG, "bind index out of range"); n->bindindex = index; return ARTNET_EOK; }

int artnet_set_short_name(node_t *n, const char *name)
{
	if (!n || !name)
		return fail(ARTNET_EARG, "no name");
	strncpy(n->short_name, name, sizeof(n->short_name) - 1);
	return ARTNET_EOK;
}

int artnet_set_long_name(node_t *n, const char *name)
{
	if (!n || !name)
		return fail(ARTNET_EARG, "no name");
	strncpy(n->long_name, name, sizeof(n->long_name) - 1);
	return ARTNET_EOK;
}

int artnet_set_node_type(node_t *n, int type)
{
	if (!n || (type != ARTNET_SRV && type != ARTNET_RAW))
		return fail(ARTNET_EARG, "unknown node type");
	n->type = type;
	return ARTNET_EOK;
}

int artnet_set_port_type(node_t *n, int port, int settings, int data_code)
{
	if (!n || port < 0 || port >= PORTS)
		return fail(ARTNET_EARG, "port out of range");
	n->port_type[port] = (uint8_t)((settings & (ENABLE_INPUT | ENABLE_OUTPUT)) | (data_code & 0x3f));
	return ARTNET_EOK;
}

int artnet_set_port_addr(node_t *n, int port, int dir, uint8_t addr)
{
	if (!n || port < 0 || port >= PORTS || addr > 15)
		return fail(ARTNET_EARG, "port or address out of range");
	if (dir == PORT_INPUT)
		n->in_addr[port] = addr;
	else if (dir == PORT_OUTPUT)
		n->out_addr[port] = addr;
	else
		return fail(ARTNET_EARG, "unknown port direction");
	return ARTNET_EOK;
}

int artnet_join2(node_t *master, node_t *n)
{
	if (!master || !n || master == n || master->master || n->running || master->joined_count == MAX_JOINED)
		return fail(ARTNET_EACTION, "cannot join these nodes");
	if (master->ip.s_addr != n->ip.s_addr)
		return fail(ARTNET_EARG, "joined nodes must share the IP address");
	n->master = master;
	master->joined[master->joined_count++] = n;
	return ARTNET_EOK;
}

int artnet_start(node_t *n)
{
	struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(ARTNET_PORT) };
	int on = 1;
	if (!n || n->running)
		return fail(ARTNET_ESTATE, "node already started");
	if (!n->master) {
		addr.sin_addr = n->ip;
		if ((n->sd = socket(AF_INET, SOCK_DGRAM, 0)) < 0)
			return fail(ARTNET_ENET, "socket failed");
		setsockopt(n->sd, SOL_SOCKET, SO_BROADCAST, &on, sizeof(on));
		if (bind(n->sd, (struct sockaddr *)&addr, sizeof(addr)) != 0) {
			close(n->sd);
			n->sd = -1;
			return fail(ARTNET_ENET, "cannot bind UDP port 6454 on this address");
		}
	}
	else if (!n->master->running)
		return fail(ARTNET_ESTATE, "master not started");
	n->running = 1;
	return ARTNET_EOK;
}

int artnet_stop(node_t *n)
{
	if (!n || !n->running)
		return fail(ARTNET_ESTATE, "node not started");
	if (!n->master) {
		close(n->sd);
		n->sd = -1;
	}
	n->running = 0;
	return ARTNET_EOK;
}

int artnet_destroy(node_t *n)
{
	if (!n)
		return fail(ARTNET_EARG, "no node");
	if (!n->master && n->sd >= 0)
		close(n->sd);
	free(n);
	return ARTNET_EOK;
}

int artnet_send_dmx(node_t *n, int port, int len, const uint8_t *data)
{
	if (!n || port < 0 || port >= PORTS)
		return fail(ARTNET_EARG, "port out of range");
	if (!(n->port_type[port] & ENABLE_INPUT))
		return fail(ARTNET_EACTION, "port is no input port");
	if (++n->seq[port] == 0)
		n->seq[port] = 1;
	return send_universe(n, universe(n, n->net, n->subnet, n->in_addr[port]), port, n->seq[port], len, data);
}

int artnet_raw_send_dmx2(node_t *n, uint8_t net, uint8_t sub, uint8_t uni, uint16_t len, const uint8_t *data)
{
	if (!n)
		return fail(ARTNET_EARG, "no node");
	return send_universe(n, universe(n, net, sub, uni), 0, 0, len, data);
}

int artnet_raw_send_dmx(node_t *n, uint8_t uni, uint16_t len, const uint8_t *data)
{
	if (!n || n->type != ARTNET_RAW)
		return fail(ARTNET_EACTION, "raw sends need a RAW node");
	return send_universe(n, uni, 0, 0, len, data);
}

int artnet_send_sync(node_t *n)
{
	uint8_t p[14] = { 0 };
	if (!n)
		return fail(ARTNET_EARG, "no node");
	header(p, OP_SYNC);
	return send_to(n, n->bcast, ARTNET_PORT, p, sizeof(p));
}

int artnet_send_poll(node_t *n, const char *ip, int talk_to_me)
{
	uint8_t p[14] = { 0 };
	struct in_addr to = n ? n->bcast : (struct in_addr){ 0 };
	if (!n || (ip && inet_pton(AF_INET, ip, &to) != 1))
		return fail(ARTNET_EARG, "invalid node or IP address");
	header(p, OP_POLL);
	p[12] = (uint8_t)talk_to_me;
	return send_to(n, to, ARTNET_PORT, p, sizeof(p));
}

/* waits up to timeout seconds for packets and handles all that arrived */
int artnet_read(node_t *n, int timeout)
{
	uint8_t p[1024];
	struct sockaddr_in from;
	socklen_t from_len;
	struct timeval tv = { .tv_sec = timeout };
	fd_set set;
	int len, k, opcode;
	if (!n || n->master || n->sd < 0)
		return fail(ARTNET_ESTATE, "only a started master node reads");
	FD_ZERO(&set);
	FD_SET(n->sd, &set);
	if (select(n->sd + 1, &set, NULL, NULL, &tv) <= 0)
		return ARTNET_EOK;
	for (;;) {
		from_len = sizeof(from);
		if ((len = recvfrom(n->sd, p, sizeof(p), MSG_DONTWAIT, (struct sockaddr *)&from, &from_len)) < 0)
			return ARTNET_EOK;
		if (len < 12 || memcmp(p, "Art-Net", 8) != 0 || (!n->receive_local && from.sin_addr.s_addr == n->ip.s_addr))
			continue;
		opcode = p[8] | (p[9] << 8);
		if (opcode == OP_DMX)
			receive_dmx(n, p, len);
		else if (opcode == OP_POLLREPLY)
			learn_peer(n, p, len);
		else if (opcode == OP_POLL)
			for (k = -1; k < n->joined_count; k++)
				send_poll_reply(k < 0 ? n : n->joined[k], &from);
	}
}

uint8_t *artnet_read_dmx(node_t *n, int port, int *len)
{
	if (!n || port < 0 || port >= PORTS || !len) {
		fail(ARTNET_EARG, "port out of range");
		return NULL;
	}
	*len = n->rx_len[port];
	return n->rx[port];
}

const char *artnet_strerror(void)
{
	return error_text;
}
