/* Stand-in for CheckClient.dll, the licence check of the client machines the dongle authorises.
 * There is no dongle: no computer is authorised. */
int CheckComputerName(const void *clientName) { (void)clientName; return 0; }
