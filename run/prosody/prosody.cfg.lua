-- The bus server: prosody (Debian) for the product's processes on this machine, started by
-- run/start-bus.sh. Local only, plain SASL without TLS, one host "localhost" and the chat-room
-- service "conference.localhost" where the processes meet.
-- ELVOLIX_BUS_DIR (data, pid file, logs) and ELVOLIX_C2S_PORT (the port of the registry seed,
-- HKLM\Software\Minerex West\PA\Jabber\C2SPort) come from run/env.sh.

local bus_dir = ENV_ELVOLIX_BUS_DIR or "/tmp/elvolix-bus"

run_as_root = true
data_path = bus_dir .. "/data"
pidfile = bus_dir .. "/prosody.pid"
certificates = bus_dir -- no TLS: an empty certificate folder
log = {
	info = bus_dir .. "/prosody.log";
	error = bus_dir .. "/prosody.err";
}

interfaces = { "127.0.0.1" }
c2s_interfaces = { "127.0.0.1" }
c2s_ports = { tonumber(ENV_ELVOLIX_C2S_PORT) or 15222 }

modules_enabled = { "saslauth", "disco", "posix" }
modules_disabled = { "s2s", "offline" }

authentication = "internal_hashed"
allow_registration = false
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
-- the processes pass whole data sets (folder trees, contacts, calendars) as IQ payloads
c2s_stanza_size_limit = 16 * 1024 * 1024

VirtualHost "localhost"

Component "conference.localhost" "muc"
	muc_room_locking = false
