"""Stand-in for the YouTravel (code UTR) XML API, read by HotelSources/YouTravel/src/YouTravel.cs.

GET query strings answered in XML (root HtSearchRq): /youtravel/webservices/index.asp (search) and
/get_canx_policy.asp (YouTravelUrl), /youtravel/book/webservices/bookings.asp and /cancel.asp
(YouTravelBookUrl). Credentials: Username/Password query parameters (the cancellation-policy call
carries only its token); a failure answers <Success>False</Success>.
"""
import itertools
import threading
from datetime import timedelta
from xml.sax.saxutils import escape, quoteattr

import common

PATH = 'youtravel'
CODE = 'UTR'
SESSIONS = {}
_lock = threading.Lock()
_numbers = itertools.count(1)


def fail(message):
    return 200, 'text/xml', '<HtSearchRq><Success>False</Success><Error>%s</Error></HtSearchRq>' % escape(message)


def room_offers(q):
    """Check-in, nights and the hotels asked for by a search."""
    check_in = common.parse_date(q['Checkin_Date'])
    nights = int(float(q['Nights']))
    if q.get('HID'):
        hotels = [common.hotel(q['HID'].split('|')[-1])]
    else:
        hotels = common.hotels_in(q.get('DSTN', ''))
    return check_in, nights, [h for h in hotels if h]


def token(h, o, check_in, nights):
    return '%s_%s_%s_%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights)


def search(q):
    check_in, nights, hotels = room_offers(q)
    rooms = int(q.get('Rooms') or 1)
    with _lock:
        session = 'YT%06d' % next(_numbers)
        SESSIONS[session] = (check_in.isoformat(), nights)
    out = []
    for h in hotels:
        per_room = []
        for n in range(1, rooms + 1):
            per_room.append('<Room_%d>%s</Room_%d>' % (n, ''.join(
                '<Room Id=%s><Type>%s</Type><Board>%s</Board><Rates Final_Rate="%.2f" Original_Rate="%.2f" />'
                '<CanxPolicy token=%s /></Room>'
                % (quoteattr(common.code_of(h) + '-' + o['RoomCode']), escape(o['RoomName']), o['MealCode'], o['Total'],
                   o['Total'], quoteattr(token(h, o, check_in, nights)))
                for o in common.offers(CODE, h, check_in, nights, 1)), n))
        out.append('<Hotel ID="%s"><Hotel_Name>%s</Hotel_Name><Youtravel_Rating>%s</Youtravel_Rating>%s</Hotel>'
                   % (common.code_of(h), escape(h['HotelName']), h['StarRating'], ''.join(per_room)))
    return 200, 'text/xml', ('<HtSearchRq><Success>True</Success><session id="%s"><Currency>%s</Currency>%s</session></HtSearchRq>'
                             % (session, common.INVENTORY['currency'], ''.join(out)))


def canx_policy(q):
    """Free until the offer's last free day, then the whole stay of one room is charged."""
    try:
        code, room_code, day, nights = q.get('token', '').split('_')
        check_in = common.parse_date(day)
        o = common.offer(CODE, common.hotel(code), room_code, check_in, int(nights), 1)
    except (ValueError, TypeError):
        o = None
    if not o:
        return fail('Unknown token')
    return 200, 'text/xml', ('<HtSearchRq><Success>True</Success><Policies><Policy><Fees>%.2f</Fees><FromDate>%s</FromDate>'
                             '</Policy></Policies></HtSearchRq>' % (o['Total'], (o['FreeUntil'] + timedelta(days=1)).isoformat()))


def book(q):
    if q.get('Session_ID') not in SESSIONS:
        return fail('Session expired')
    check_in = common.parse_date(q['Checkin_Date'])
    nights = int(float(q['Nights']))
    booked = []
    for n in range(1, int(q.get('Rooms') or 1) + 1):
        code, _, room_code = q.get('RID' if n == 1 else 'RID_%d' % n, '').partition('-')
        h = common.hotel(code)
        o = h and common.offer(CODE, h, room_code, check_in, nights, 1)
        if not o or '%.2f' % o['Total'] != '%.2f' % float(q.get('Room%d_Rate' % n) or 0):
            return fail('Room %d is not available at that rate' % n)
        booked.append(o['RoomCode'])
    reference = common.book(CODE, {'hotel': code, 'rooms': booked, 'checkIn': check_in.isoformat(), 'nights': nights,
                                   'customer': q.get('Customer_Lastname')})
    return 200, 'text/xml', ('<HtSearchRq><Success>True</Success><Booking_ref>%s</Booking_ref>'
                             '<Voucher_Url>http://127.0.0.1:8742/youtravel/voucher/%s</Voucher_Url></HtSearchRq>'
                             % (reference, reference))


def cancel(q):
    reference = q.get('Booking_ref', '')
    if not common.cancel(CODE, reference):
        return fail('Booking %s cannot be cancelled' % reference)
    return 200, 'text/xml', '<HtSearchRq><Success>True</Success><Booking_ref>%s</Booking_ref></HtSearchRq>' % escape(reference)


def handle(req):
    page = req.path.rstrip('/').rsplit('/', 1)[-1]
    q = req.query
    if page == 'get_canx_policy.asp':
        return canx_policy(q)
    if not common.credentials_ok(CODE, q.get('Username'), q.get('Password')):
        return fail('Invalid Username or Password')
    if page == 'index.asp':
        return search(q)
    if page == 'bookings.asp':
        return book(q)
    if page == 'cancel.asp':
        return cancel(q)
    return fail('Unknown page ' + page)
