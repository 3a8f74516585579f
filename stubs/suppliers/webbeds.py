"""Stand-in for the WebbedsSunHotels (code WBS) XML API, read by HotelSources/WebbedsSunHotels/src/WebbedsSunHotels.cs.

GET query strings answered in un-namespaced XML without a declaration:
/webbeds/1/PostGet/NonStaticXMLAPI.asmx/Search and /GetRoomTypes (WebbedsSunHotelsUrl),
/webbeds/book/1/PostGet/Booking.asmx/PreBook, /Book and /CancelBooking (WebbedsSunHotelsBookUrl).
Credentials: userName/password query parameters; a failure answers an error naming
Fitruums.Framework.Exceptions, which the adapter treats as a failed call.
"""
import itertools
import threading
from datetime import timedelta
from xml.sax.saxutils import escape

import common

PATH = 'webbeds'
CODE = 'WBS'
ROOM_TYPES = {'STD': 1, 'DLX': 2}      # inventory room code -> roomtype.ID
MEALS = {'RO': '1', 'BB': '3'}        # inventory meal code -> meal id
PREBOOKS = {}
_lock = threading.Lock()
_numbers = itertools.count(1)


def error(message):
    return 200, 'text/xml', ('<Error><ErrorType>Fitruums.Framework.Exceptions.ApiException</ErrorType>'
                             '<Message>%s</Message></Error>' % escape(message))


def deadline_hours(check_in, free_until):
    """Hours before check-in from which the stay is charged: the day after the last free day."""
    return (check_in - (free_until + timedelta(days=1))).days * 24


def room_id(h, room_code):
    return '%s%02d' % (common.code_of(h), ROOM_TYPES[room_code])


def from_room_id(rid):
    """(hotel, inventory room code) of a room id made by room_id."""
    h = common.hotel(rid[:-2])
    code = next((c for c, n in ROOM_TYPES.items() if n == int(rid[-2:] or 0)), None)
    return h, code


def stay(q, check_in_key='checkInDate', check_out_key='checkOutDate'):
    check_in = common.parse_date(q[check_in_key])
    return check_in, (common.parse_date(q[check_out_key]) - check_in).days


def search(q):
    check_in, nights = stay(q)
    rooms = int(q.get('numberOfRooms') or 1)
    if q.get('hotelIDs'):
        hotels = [common.hotel(c) for c in q['hotelIDs'].split(',')]
    else:
        hotels = common.hotels_in(q.get('destinationID', ''))
    out = []
    for h in [h for h in hotels if h]:
        types = []
        for o in common.offers(CODE, h, check_in, nights, rooms):
            types.append(
                '<roomtype><roomtype.ID>%d</roomtype.ID><rooms><room><id>%s</id><beds>2</beds><notes></notes>'
                '<meals><meal><id>%s</id><prices><price currency="%s">%.2f</price></prices></meal></meals>'
                '<cancellation_policies><cancellation_policy><deadline>%d</deadline><percentage>100</percentage>'
                '</cancellation_policy></cancellation_policies></room></rooms></roomtype>'
                % (ROOM_TYPES[o['RoomCode']], room_id(h, o['RoomCode']), MEALS[o['MealCode']], o['Currency'],
                   o['Total'], deadline_hours(check_in, o['FreeUntil'])))
        out.append('<hotel><hotel.id>%s</hotel.id><destination_id>%s</destination_id><roomtypes>%s</roomtypes></hotel>'
                   % (common.code_of(h), q.get('destinationID', ''), ''.join(types)))
    return 200, 'text/xml', '<searchresult><hotels>%s</hotels></searchresult>' % ''.join(out)


def room_types():
    names = {r['RoomCode']: r['RoomName'] for r in common.INVENTORY['rooms']}
    return 200, 'text/xml', '<getRoomTypesResult><roomTypes>%s</roomTypes></getRoomTypesResult>' % ''.join(
        '<roomType><id>%d</id><name>%s</name></roomType>' % (n, escape(names[c])) for c, n in ROOM_TYPES.items())


def offer_of(q):
    """The offer a PreBook or Book asks for, with its hotel, check-in and nights, or None."""
    h, room_code = from_room_id(q.get('roomId', '0'))
    check_in, nights = stay(q)
    o = h and room_code and common.offer(CODE, h, room_code, check_in, nights, int(q.get('rooms') or 1))
    if not o or MEALS[o['MealCode']] != q.get('mealId'):
        return None
    return h, check_in, nights, o


def policy(check_in, o, tag_case):
    hours = deadline_hours(check_in, o['FreeUntil'])
    text = 'Free cancellation until %s; after that 100%% of the stay is charged.' % o['FreeUntil'].isoformat()
    if tag_case == 'upper':
        return ('<CancellationPolicies><CancellationPolicy><Text>%s</Text><Deadline>%d</Deadline>'
                '<Percentage>100</Percentage></CancellationPolicy></CancellationPolicies>' % (text, hours))
    return ('<cancellationpolicies><cancellationpolicy><text>%s</text><deadline>%d</deadline><percentage>100</percentage>'
            '</cancellationpolicy></cancellationpolicies>' % (text, hours))


def prebook(q):
    found = offer_of(q)
    if not found:
        return error('Room is not available.')
    h, check_in, nights, o = found
    with _lock:
        code = 'PB%06d' % next(_numbers)
        PREBOOKS[code] = q.get('roomId')
    return 200, 'text/xml', ('<preBookResult><PreBookCode>%s</PreBookCode><Price currency="%s">%.2f</Price>%s</preBookResult>'
                             % (code, o['Currency'], o['Total'], policy(check_in, o, 'upper')))


def book(q):
    found = offer_of(q)
    if not found or PREBOOKS.get(q.get('preBookCode')) != q.get('roomId'):
        return error('Invalid PreBookCode or room.')
    h, check_in, nights, o = found
    reference = common.book(CODE, {'hotel': common.code_of(h), 'room': o['RoomCode'], 'checkIn': check_in.isoformat(),
                                   'nights': nights, 'yourRef': q.get('yourRef'), 'total': o['Total'],
                                   'charged_from': o['FreeUntil'] + timedelta(days=1)})
    return 200, 'text/xml', (
        '<bookResult><booking><bookingnumber>%s</bookingnumber><hotel.id>%s</hotel.id><hotel.name>%s</hotel.name>'
        '<hotel.address>%s</hotel.address><numberofrooms>%s</numberofrooms><roomtype>%s</roomtype><mealId>%s</mealId>'
        '<checkindate>%s</checkindate><checkoutdate>%s</checkoutdate><prices><price currency="%s">%.2f</price></prices>'
        '<yourref>%s</yourref>%s</booking></bookResult>'
        % (reference, common.code_of(h), escape(h['HotelName']), escape(h['Address']), q.get('rooms'),
           escape(o['RoomName']), q.get('mealId'), check_in.isoformat(), (check_in + timedelta(days=nights)).isoformat(),
           o['Currency'], o['Total'], escape(q.get('yourRef', '')), policy(check_in, o, 'lower')))


def cancel(q):
    reference = q.get('bookingID', '').strip()
    charge = common.charge(reference)
    code = '1' if common.cancel(CODE, reference) else '-1'
    return 200, 'text/xml', ('<result><Code>%s</Code><CancellationPaymentMethod><id>1</id><name>Invoice</name>'
                             '<cancellationfee>%.2f</cancellationfee></CancellationPaymentMethod></result>' % (code, charge))


def handle(req):
    q = {k: v.strip() for k, v in req.query.items()}
    if not common.credentials_ok(CODE, q.get('userName'), q.get('password')):
        return error('Invalid username or password.')
    method = req.path.rstrip('/').rsplit('/', 1)[-1]
    if method == 'Search':
        return search(q)
    if method == 'GetRoomTypes':
        return room_types()
    if method == 'PreBook':
        return prebook(q)
    if method == 'Book':
        return book(q)
    if method == 'CancelBooking':
        return cancel(q)
    return error('Unknown method ' + method)
