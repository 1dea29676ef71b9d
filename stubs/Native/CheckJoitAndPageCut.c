/* Stand-in for CheckJoitAndPageCut.dll, the licence checks of the dongle. There is no dongle:
 * every check refuses (no licence, count 0). */
int JointAndPageCut(void) { return 0; }
int GetClientLicense(void) { return 0; }
int GetInxLicense(void) { return 0; }
