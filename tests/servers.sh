#!/bin/bash
# Starts the local servers the WinSCP tests use, on loopback only: an SSH server (SFTP) on port
# 2222 and an FTP server on port 2121, both for the user pmtest / pmtest, over the folder
# /tmp/pingmonitor-tests/remote. Does nothing for a server that already answers.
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
