#!/bin/bash
# Builds the solution and starts the service at http://127.0.0.1:8740/Service1.svc/GetData
# (nginx -> FastCGI 127.0.0.1:9740 -> fastcgi-mono-server4), with the HSD database (MariaDB) and the
# back-office and supplier stand-ins beside it.
# The site and every log live in the run folder (.run). Stop with scripts/stop.sh.
set -euo pipefail
HERE=$(cd "$(dirname "$0")/.." && pwd)
RUN=${RUN:-$HERE/.run}
mkdir -p "$RUN"
dotnet build "$HERE/HotelBackend.sln" -nologo -v q
source "$HERE/stubs/hsd.sh"
source "$HERE/stubs/MyHubService/hub.sh"
source "$HERE/stubs/suppliers/suppliers.sh"
db_start "$RUN"
hub_start "$RUN"
suppliers_start "$RUN"
SITE=$RUN/site
rm -rf "$SITE" && mkdir -p "$SITE/bin"
cp "$HERE/HotelService/Service1.svc" "$HERE/HotelService/Web.config" "$SITE/"
cp "$HERE/HotelService/bin/Debug/net48/"*.dll "$SITE/bin/"
# The folders the code writes its logs and its search and price state to.
for d in Audit ErrorFiles BookingLog HotelXml/AllSupplier HotelXml/Rooms HotelXml/Client HotelXml/CommonRQ \
  HotelXml/{ASA,DOTW,Lantenix,RateHawk,WebbedsSunHotels}/{Search,Rooms,Booking,Cancel} \
  HotelXml/{Lanvano,Olympia,TS,Stuba,YouTravel}/{Search,Booking,Cancel} HotelXml/HP/Search \
  HotelXml/Lantenix/Certification/Scenario2 HotelXml/TBO/Cert; do
  mkdir -p "$SITE/StaticData/Temp/$d"
done
sed -e "s#@ROOT@#$SITE#g" -e "s#@RUN@#$RUN#g" "$HERE/scripts/nginx.conf" > "$RUN/nginx.conf"
# From the run folder: logs written off the request thread, where Mono's MapPath is null, land there.
(cd "$RUN" && exec fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9740 > "$RUN/fastcgi.log" 2>&1) &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf" > "$RUN/nginx.out" 2>&1 &
echo $! > "$RUN/nginx.master.pid"
for i in $(seq 1 60); do
  code=$(curl -s -o /dev/null -w '%{http_code}' -X POST -H 'Content-Type: text/xml' --data-binary '' http://127.0.0.1:8740/Service1.svc/GetData || true)
  [ "$code" = 200 ] && { echo "service up at http://127.0.0.1:8740/Service1.svc/GetData"; exit 0; }
  sleep 0.5
done
echo "service did not come up"; tail -40 "$RUN/fastcgi.log" "$RUN/nginx-error.log" 2>/dev/null; exit 1
