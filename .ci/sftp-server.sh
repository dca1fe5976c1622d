#!/usr/bin/env bash
# Starts Debian's openssh-server as the project's SFTP server: 127.0.0.1:2222, user garronia.
set -euo pipefail
id garronia >/dev/null 2>&1 || useradd -m garronia
echo 'garronia:garronia-sftp' | chpasswd
mkdir -p ~garronia/upload /run/sshd && chown garronia ~garronia/upload
ssh-keygen -A >/dev/null
cat > /etc/ssh/sshd_garronia_config <<CONF
Port 2222
ListenAddress 127.0.0.1
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM yes
AllowUsers garronia
Subsystem sftp internal-sftp
PidFile /run/sshd-garronia.pid
CONF
if ! (exec 3<>/dev/tcp/127.0.0.1/2222) 2>/dev/null; then
  /usr/sbin/sshd -f /etc/ssh/sshd_garronia_config
fi
