/* Stand-in for the modem-control lines (DTR, RTS) of a real serial port, which a pty does not have.
 * Mono's SerialPort sets DTR and RTS through MonoPosixHelper's set_signal when it opens a port, and
 * fails on a pty; a test maps set_signal to this one (mono_dllmap_insert), which accepts the change. */
int set_signal(int fd, int signal, int value)
{
    return 0;
}
