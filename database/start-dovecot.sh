#!/usr/bin/env bash
# Starts a private Dovecot (Debian's dovecot-imapd, dovecot-pop3d) that serves the Maildir of start-smtp.sh
# (${MAILDIR:-/tmp/ticketsystem-mail/Maildir}) over IMAP on 127.0.0.1:${IMAP_PORT:-10143} and POP3 on
# 127.0.0.1:${POP3_PORT:-10110}, plain login without TLS, user "ticket" with password "ticket".
# Its configuration, state and log are in ${DOVECOT_DIR:-/tmp/ticketsystem-dovecot}.
# Usage: database/start-dovecot.sh
set -e
DIR="${DOVECOT_DIR:-/tmp/ticketsystem-dovecot}"
MAILDIR="${MAILDIR:-/tmp/ticketsystem-mail/Maildir}"
IMAP_PORT="${IMAP_PORT:-10143}"
POP3_PORT="${POP3_PORT:-10110}"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2> /dev/null; }
# Dovecot reads mail as an unprivileged user (Debian's "mail"); the SMTP server, as root, can still write there.
mkdir -p "$DIR/run" "$DIR/mail" "$MAILDIR/new" "$MAILDIR/cur" "$MAILDIR/tmp"
chown -R mail:mail "$DIR/mail" "$MAILDIR"
echo "ticket:{PLAIN}ticket" > "$DIR/users"
cat > "$DIR/dovecot.conf" <<EOF
base_dir = $DIR/run
state_dir = $DIR/state
log_path = $DIR/dovecot.log
listen = 127.0.0.1
protocols = imap pop3
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
default_internal_user = dovecot
default_login_user = dovenull
first_valid_uid = 1
mail_location = maildir:$MAILDIR:INDEX=$DIR/mail/index:CONTROL=$DIR/mail/control
pop3_uidl_format = %u
passdb {
  driver = passwd-file
  args = $DIR/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$DIR/mail
}
service imap-login {
  inet_listener imap {
    port = $IMAP_PORT
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    port = $POP3_PORT
  }
  inet_listener pop3s {
    port = 0
  }
}
EOF
if ! listening "$IMAP_PORT"; then
    /usr/sbin/dovecot -c "$DIR/dovecot.conf"
    for i in $(seq 30); do
        listening "$IMAP_PORT" && listening "$POP3_PORT" && break
        sleep 1
    done
fi
echo "Dovecot ready: IMAP 127.0.0.1:$IMAP_PORT, POP3 127.0.0.1:$POP3_PORT (user ticket, password ticket, Maildir $MAILDIR)"
