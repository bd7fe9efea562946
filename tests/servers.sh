#!/bin/bash
# Starts the local servers the WinSCP tests use, on loopback only: an SSH server (SFTP) on port
# 2222, an FTP server on port 2121 and an implicit FTPS server on port 2990 (certificate
# ftps.crt), all for the user pmtest / pmtest, over the folder /tmp/pingmonitor-tests/remote.
# Does nothing for a server that already answers.
set -e
dir=/tmp/pingmonitor-tests
mkdir -p "$dir/remote" /run/sshd
chmod 755 "$dir" "$dir/remote"
id pmtest >/dev/null 2>&1 || useradd -M -d "$dir/remote" -s /bin/sh pmtest
echo pmtest:pmtest | chpasswd
if ! (exec 3<>/dev/tcp/127.0.0.1/2222) 2>/dev/null; then
    [ -f "$dir/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/ssh_host_ed25519_key"
    /usr/sbin/sshd -f /dev/null -h "$dir/ssh_host_ed25519_key" -o ListenAddress=127.0.0.1 -o Port=2222 \
        -o PasswordAuthentication=yes -o UsePAM=no -o PidFile="$dir/sshd.pid" \
        -o "Subsystem=sftp internal-sftp"
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null; then
    nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u pmtest -P pmtest -d "$dir/remote" >"$dir/ftp.log" 2>&1 &
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2121) 2>/dev/null && break; sleep 0.1; done
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/2990) 2>/dev/null; then
    [ -f "$dir/ftps.crt" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -keyout "$dir/ftps.key" -out "$dir/ftps.crt" 2>/dev/null
    nohup /usr/bin/python3 - "$dir" >"$dir/ftps.log" 2>&1 <<'EOF' &
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

class ImplicitTLS(TLS_FTPHandler):
    """Implicit FTPS: TLS starts at connect, and the greeting follows the handshake."""
    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        TLS_FTPHandler.handle(self)

d = sys.argv[1]
ImplicitTLS.certfile, ImplicitTLS.keyfile = d + "/ftps.crt", d + "/ftps.key"
ImplicitTLS.authorizer = DummyAuthorizer()
ImplicitTLS.authorizer.add_user("pmtest", "pmtest", d + "/remote", perm="elr")
FTPServer(("127.0.0.1", 2990), ImplicitTLS).serve_forever()
EOF
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2990) 2>/dev/null && break; sleep 0.1; done
fi
