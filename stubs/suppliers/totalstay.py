"""Stand-in for the TotalStay (code TOT) XML API, read by HotelSources/TotalStay/src/TotalStay.cs.

One URL (TotalStayUrl, /totalstay/xml/book.aspx?) taking a form POST whose body is "Data=" and the raw
request XML; the root names the operation: SearchRequest (a RegionID, or PropertyReferenceIDs),
PreBookRequest (price check, answers a PreBookingToken and the cancellation bands), BookRequest,
BookingRequest (retrieve), PreCancelRequest and CancelRequest. Credentials: LoginDetails/Login and
Password. Every answer carries ReturnStatus/Success; a failure answers false with the reason in Exception.
"""
import itertools
import re
import threading
import xml.etree.ElementTree as ET
from datetime import date, timedelta
from xml.sax.saxutils import escape

import common

PATH = 'totalstay'
CODE = 'TOT'
MEAL_IDS = {'RO': '1', 'BB': '3'}
PREBOOKS = {}
_lock = threading.Lock()
_numbers = itertools.count(1)


def fail(root, message):
    return 200, 'text/xml', '<%s><ReturnStatus><Success>false</Success><Exception>%s</Exception></ReturnStatus></%s>' % (
        root, escape(message), root)


def ok(root, body):
    return 200, 'text/xml', '<%s><ReturnStatus><Success>true</Success></ReturnStatus>%s</%s>' % (root, body, root)


def room_type_id(h, o):
    return '%s%s' % (common.code_of(h), {'STD': '01', 'DLX': '02'}.get(o['RoomCode'], '00'))


def token(h, o, check_in, nights):
    return 'T%s%s%s%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights)


def search(rq):
    details = rq.find('SearchDetails')
    check_in = common.parse_date(details.findtext('ArrivalDate'))
    nights = int(float(details.findtext('Duration')))
    if details.find('PropertyReferenceIDs') is not None:
        hotels = [common.hotel(i.text) for i in details.findall('PropertyReferenceIDs/PropertyReferenceID')]
    else:
        hotels = [h for h in common.hotels_in(details.findtext('RegionID', ''))
                  if float(h['StarRating']) >= float(details.findtext('MinStarRating') or 0)]
    rooms = len(details.findall('RoomRequests/RoomRequest'))
    out = []
    for h in [h for h in hotels if h]:
        city = next(c for c in common.INVENTORY['cities'] if c['GTCityId'] == h['GTCityId'])
        types = ''.join(
            '<RoomType><Seq>%d</Seq><PropertyRoomTypeID>%s</PropertyRoomTypeID><BookingToken>%s</BookingToken>'
            '<MealBasisID>%s</MealBasisID><RoomType>%s</RoomType><MealBasis>%s</MealBasis><Total>%.2f</Total></RoomType>'
            % (seq, room_type_id(h, o), token(h, o, check_in, nights), MEAL_IDS[o['MealCode']], escape(o['RoomName']),
               escape(o['MealName']), o['Total'])
            for seq in range(1, rooms + 1) for o in common.offers(CODE, h, check_in, nights, 1))
        out.append('<PropertyResult><PropertyID>%s</PropertyID><PropertyReferenceID>%s</PropertyReferenceID>'
                   '<PropertyName>%s</PropertyName><Rating>%s.0</Rating><Country>%s</Country><Region>%s</Region>'
                   '<RoomTypes>%s</RoomTypes></PropertyResult>'
                   % (common.code_of(h), common.code_of(h), escape(h['HotelName']), h['StarRating'],
                      escape(city['CountryName']), escape(city['CityName']), types))
    return ok('SearchResponse', '<PropertyResults>%s</PropertyResults>' % ''.join(out))


def chosen_offers(details):
    """The hotel, check-in, nights and the offer of every RoomBooking, or None when one is unknown."""
    h = common.hotel(details.findtext('PropertyID'))
    check_in = common.parse_date(details.findtext('ArrivalDate'))
    nights = int(float(details.findtext('Duration')))
    offers = [next((o for o in common.offers(CODE, h, check_in, nights, 1) if room_type_id(h, o) == r.findtext('PropertyRoomTypeID')
                    and token(h, o, check_in, nights) == r.findtext('BookingToken')), None) if h else None
              for r in details.findall('RoomBookings/RoomBooking')]
    return (h, check_in, nights, offers) if offers and None not in offers else None


def cancellations(check_in, offers):
    """The cancellation bands of the offers: one a day from the free-cancellation day up to arrival, each
    charging the stay; none once that day has passed (the stay is then charged from the booking on)."""
    free_until = offers[0]['FreeUntil']
    total = sum(o['Total'] for o in offers)
    return [(free_until + timedelta(days=d), free_until + timedelta(days=d + 1), total)
            for d in range((check_in - free_until).days)] if free_until > date.today() else []


def prebook(rq):
    chosen = chosen_offers(rq.find('BookingDetails'))
    if chosen is None:
        return fail('PreBookResponse', 'Room no longer available')
    h, check_in, nights, offers = chosen
    total = sum(o['Total'] for o in offers)
    with _lock:
        prebooking_token = 'PB%06d' % next(_numbers)
        PREBOOKS[prebooking_token] = chosen
    return ok('PreBookResponse', '<PreBookingToken>%s</PreBookingToken><TotalPrice>%.2f</TotalPrice><Cancellations>%s'
              '</Cancellations>' % (prebooking_token, total, ''.join(
                  '<Cancellation><StartDate>%s</StartDate><EndDate>%s</EndDate><Penalty>%.2f</Penalty></Cancellation>'
                  % (start.isoformat(), end.isoformat(), penalty) for start, end, penalty in cancellations(check_in, offers))))


def book(rq):
    details = rq.find('BookingDetails')
    chosen = PREBOOKS.pop(details.findtext('PreBookingToken', ''), None)
    if chosen is None:
        return fail('BookResponse', 'Unknown PreBookingToken')
    h, check_in, nights, offers = chosen
    reference = common.book(CODE, {'hotel': common.code_of(h), 'rooms': [o['RoomCode'] for o in offers],
                                   'total': sum(o['Total'] for o in offers), 'trade': details.findtext('TradeReference'),
                                   'charged_from': offers[0]['FreeUntil']})
    return ok('BookResponse', '<BookingReference>%s</BookingReference><PropertyBookings><PropertyBooking>'
              '<PropertyBookingReference>%s-1</PropertyBookingReference></PropertyBooking></PropertyBookings>'
              % (reference, reference))


def booking(reference):
    b = common.BOOKINGS.get(reference)
    return b if b is not None and b['supplier'] == CODE else None


def retrieve(rq):
    reference = rq.findtext('BookingReference', '')
    b = booking(reference)
    if b is None:
        return fail('BookingResponse', 'Unknown booking ' + reference)
    return ok('BookingResponse', '<BookingReference>%s</BookingReference><Status>%s</Status><TotalPrice>%.2f</TotalPrice>'
              % (escape(reference), b['status'], b['total']))


def precancel(rq):
    reference = rq.findtext('BookingReference', '')
    b = booking(reference)
    if b is None or b['status'] != 'Confirmed':
        return fail('PreCancelResponse', 'Booking %s cannot be cancelled' % reference)
    return ok('PreCancelResponse', '<BookingReference>%s</BookingReference><CancellationCost>%.2f</CancellationCost>'
              '<CancellationToken>C%s</CancellationToken>' % (escape(reference), common.charge(reference), escape(reference)))


def cancel(rq):
    reference = rq.findtext('BookingReference', '')
    if rq.findtext('CancellationToken') != 'C' + reference or not common.cancel(CODE, reference):
        return fail('CancelResponse', 'Booking %s cannot be cancelled' % reference)
    return ok('CancelResponse', '')


OPERATIONS = {'SearchRequest': search, 'PreBookRequest': prebook, 'BookRequest': book, 'BookingRequest': retrieve,
              'PreCancelRequest': precancel, 'CancelRequest': cancel}


def handle(req):
    body = req.body[len('Data='):] if req.body.startswith('Data=') else req.body
    rq = ET.fromstring(re.sub(r'<\?xml[^>]*\?>', '', body).strip())
    root = rq.tag.replace('Request', 'Response')
    if not common.credentials_ok(CODE, rq.findtext('LoginDetails/Login'), rq.findtext('LoginDetails/Password')):
        return fail(root, 'Invalid login')
    if rq.tag not in OPERATIONS:
        return fail(root, 'Unknown request ' + rq.tag)
    return OPERATIONS[rq.tag](rq)
