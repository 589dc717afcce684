#!/usr/bin/env bash
# Starts a private SMTP server (Debian's python3-aiosmtpd) on 127.0.0.1:${SMTP_PORT:-2525} that writes
# every mail it receives into the Maildir ${MAILDIR:-/tmp/ticketsystem-mail/Maildir} (log beside it).
# Usage: database/start-smtp.sh
set -e
PORT="${SMTP_PORT:-2525}"
MAILDIR="${MAILDIR:-/tmp/ticketsystem-mail/Maildir}"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2> /dev/null; }
mkdir -p "$(dirname "$MAILDIR")"
if ! listening; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$PORT" -c aiosmtpd.handlers.Mailbox "$MAILDIR" \
        > "$(dirname "$MAILDIR")/smtp.log" 2>&1 &
    for i in $(seq 30); do
        listening && break
        sleep 1
    done
fi
echo "SMTP server ready on 127.0.0.1:$PORT (Maildir $MAILDIR)"
