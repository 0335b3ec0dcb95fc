# Sourced by run.sh and test.sh: points the game's server names at this machine, starts the server
# stand-in (log in server.log) and stops it when the calling script exits.
grep -q "^127.0.0.1 www.game-server.example ads.example" /etc/hosts || echo "127.0.0.1 www.game-server.example ads.example" >> /etc/hosts
dotnet stubs/Server/bin/Debug/net10.0/Server.dll > server.log 2>&1 &
server_pid=$!
trap 'kill $server_pid 2>/dev/null' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null && break; sleep 0.1; done
