/* Stand-in for CheckJoitAndPageCut.dll, the licence checks of the dongle. There is no dongle:
 * every check refuses (no licence, client count 0). The INX licence answers -1: Inx admits a
 * client while the clients already started are not more than the licence, so that even a count
 * of 0 would let the first client in. */
int JointAndPageCut(void) { return 0; }
int GetClientLicense(void) { return 0; }
int GetInxLicense(void) { return -1; }
