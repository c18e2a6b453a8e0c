#!/usr/bin/env bash
# Starts and stops the mail servers for runs and tests on this machine's loopback address:
# Dovecot (IMAP) and aiosmtpd (SMTP), each on a free port, with their own configuration in a
# temporary folder. Needs root and Debian's dovecot-imapd and python3-aiosmtpd.
#
#   mail-servers.sh start USER PASSWORD   prints DIR, IMAP_PORT and SMTP_PORT (one NAME=VALUE a line)
#   mail-servers.sh adduser DIR USER PASSWORD
#   mail-servers.sh stop DIR
#
# Mail sent through SMTP lands in the INBOX of the USER given to start.
set -e

free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])'; }

add_user() {
    echo "$2:{PLAIN}$3::::::" >> "$1/users"
    mkdir -p "$1/mail/$2/cur" "$1/mail/$2/new" "$1/mail/$2/tmp"
    chown -R mail:mail "$1/mail"
}

case "$1" in
start)
    dir=$(mktemp -d /tmp/lvmail.XXXXXX)
    chmod 755 "$dir"
    imap_port=$(free_port); smtp_port=$(free_port)
    mkdir -p "$dir/run" "$dir/state" "$dir/mail"
    cat > "$dir/dovecot.conf" <<CONF
base_dir = $dir/run
state_dir = $dir/state
log_path = $dir/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
mail_uid = mail
mail_gid = mail
first_valid_uid = 1
mail_location = maildir:$dir/mail/%u
passdb {
  driver = passwd-file
  args = $dir/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$dir/mail/%u
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = $imap_port
  }
  inet_listener imaps {
    port = 0
  }
}
namespace inbox {
  inbox = yes
  separator = /
  mailbox Sent {
    special_use = \Sent
    auto = subscribe
  }
  mailbox Drafts {
    special_use = \Drafts
    auto = subscribe
  }
  mailbox Trash {
    special_use = \Trash
    auto = subscribe
  }
  mailbox Junk {
    special_use = \Junk
    auto = subscribe
  }
}
CONF
    : > "$dir/users"
    add_user "$dir" "$2" "$3"
    # The servers' own output goes to files: they keep no pipe of the caller open.
    dovecot -c "$dir/dovecot.conf" < /dev/null > "$dir/start.log" 2>&1 || { cat "$dir/start.log" >&2; exit 1; }
    setpriv --reuid=mail --regid=mail --clear-groups /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$smtp_port" \
        -c aiosmtpd.handlers.Mailbox "$dir/mail/$2" < /dev/null > "$dir/smtp.log" 2>&1 &
    echo $! > "$dir/smtp.pid"
    for _ in $(seq 50); do
        python3 -c "import socket,sys; [socket.create_connection(('127.0.0.1',p),1).close() for p in ($imap_port,$smtp_port)]" 2>/dev/null && break
        sleep 0.1
    done
    echo "DIR=$dir"; echo "IMAP_PORT=$imap_port"; echo "SMTP_PORT=$smtp_port"
    ;;
adduser)
    add_user "$2" "$3" "$4"
    ;;
stop)
    dovecot -c "$2/dovecot.conf" stop 2>/dev/null || true
    [ -f "$2/smtp.pid" ] && kill "$(cat "$2/smtp.pid")" 2>/dev/null || true
    sleep 0.2
    rm -rf "$2"
    ;;
*)
    echo "usage: $0 start USER PASSWORD | adduser DIR USER PASSWORD | stop DIR" >&2; exit 2
    ;;
esac
