"""Stand-in for the DOTW (code DOW) XML gateway, read by HotelSources/DOTW/src/DOTW.cs.

One POST endpoint (DOTWUrl, /dotw/gatewayV4.dotw/) taking <customer> with username, the MD5 of the
password, the client id (MiscellaneousField) and <request command="...">: searchhotels, getrooms,
savebooking, bookitinerary (confirm no: price the saved booking; confirm yes: book it), confirmbooking
and cancelbooking (confirm no: the penalty; confirm yes: cancel). A failure answers
<successful>FALSE</successful> with the reason in request/error/extraDetails.
"""
import hashlib
import itertools
import re
import threading
import xml.etree.ElementTree as ET
from datetime import timedelta
from xml.sax.saxutils import escape

import common

PATH = 'dotw'
CODE = 'DOW'
MEALS = {'RO': ('0', 'Room Only'), 'BB': ('1331', 'Breakfast')}
SAVED = {}
_lock = threading.Lock()
_numbers = itertools.count(1)


def fail(message):
    return 200, 'text/xml', ('<result><successful>FALSE</successful><request><error><class>stand-in</class>'
                             '<details>%s</details><extraDetails>%s</extraDetails></error></request></result>'
                             % (escape(message), escape(message)))


def ok(body):
    return 200, 'text/xml', '<result><currencyShort>GBP</currencyShort>%s<successful>TRUE</successful></result>' % body


def stay(details):
    """Check-in, nights and room count of a bookingDetails element."""
    check_in = common.parse_date(details.findtext('fromDate'))
    return check_in, (common.parse_date(details.findtext('toDate')) - check_in).days, len(details.findall('rooms/room'))


def deadline(o):
    return o['FreeUntil'].isoformat() + ' 23:59:59'


def rules(o, total, nights):
    """Free until the deadline, then the whole stay; a stay of a week or more lists only the charge."""
    free = '<rule runno="0"><toDate>%s</toDate><charge><formatted>0.00</formatted></charge></rule>' % deadline(o) if nights < 7 else ''
    return ('<cancellationRules count="%d">%s'
            '<rule runno="1"><fromDate>%s</fromDate><charge><formatted>%.2f</formatted></charge></rule></cancellationRules>'
            % (2 if free else 1, free, deadline(o), total))


def allocation(h, o, check_in, nights):
    return 'A%s%s%s%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights)


def occupancy(details):
    """(adults, children) of each requested room."""
    return [(r.findtext('adultsCode'), r.find('children').get('no')) for r in details.findall('rooms/room')]


def hotel_rooms(h, check_in, nights, rooms, guests):
    """The <rooms> of a hotel: every requested room, at its occupancy, offers every room type, each with
    one rate basis."""
    out = []
    for n in range(rooms):
        types = ''.join(
            '<roomType runno="%d" roomtypecode="%s"><name>%s</name><rateBases><rateBasis runno="0" id="%s" description="%s">'
            '<status>checked</status><rateType currencyid="416" currencyshort="GBP" nonrefundable="no" />'
            '<total><formatted>%.2f</formatted></total><allocationDetails>%s</allocationDetails>'
            '<withinCancellationDeadline>no</withinCancellationDeadline>%s</rateBasis></rateBases></roomType>'
            % (i, o['RoomCode'], escape(o['RoomName']), MEALS[o['MealCode']][0], MEALS[o['MealCode']][1],
               o['Total'], allocation(h, o, check_in, nights), rules(o, o['Total'], nights))
            for i, o in enumerate(common.offers(CODE, h, check_in, nights, 1)))
        out.append('<room runno="%d" adults="%s" children="%s" extrabeds="0">%s</room>' % ((n,) + guests[n] + (types,)))
    return '<rooms no="%d">%s</rooms>' % (rooms, ''.join(out))


def searchhotels(request):
    details = request.find('bookingDetails')
    check_in, nights, rooms = stay(details)
    ids = [v.text for v in request.iter() if v.tag == 'fieldValue']
    hotels = [common.hotel(i) for i in ids] if ids else common.hotels_in(request.findtext('return/filters/city', ''))
    return ok('<hotels count="%d">%s</hotels>' % (len(hotels), ''.join(
        '<hotel hotelid="%s">%s</hotel>' % (common.code_of(h), hotel_rooms(h, check_in, nights, rooms, occupancy(details)))
        for h in hotels if h)))


def getrooms(request):
    details = request.find('bookingDetails')
    check_in, nights, rooms = stay(details)
    h = common.hotel(details.findtext('productId'))
    if h is None:
        return fail('Unknown productId ' + details.findtext('productId', ''))
    return ok('<hotel id="%s" name="%s">%s</hotel>' % (common.code_of(h), escape(h['HotelName']),
                                                      hotel_rooms(h, check_in, nights, rooms, occupancy(details))))


def savebooking(request):
    details = request.find('bookingDetails')
    check_in, nights, rooms = stay(details)
    h = common.hotel(details.findtext('productId'))
    chosen = [(r.findtext('roomTypeCode'), r.findtext('allocationDetails')) for r in details.findall('rooms/room')]
    offers = [common.offer(CODE, h, code, check_in, nights, 1) if h else None for code, _ in chosen]
    if not offers or None in offers or any(a != allocation(h, o, check_in, nights) for (_, a), o in zip(chosen, offers)):
        return fail('Allocation not available')
    with _lock:
        code = 'SB%06d' % next(_numbers)
        SAVED[code] = {'hotel': h, 'offers': offers, 'check_in': check_in, 'nights': nights}
    return ok('<returnedCode>%s</returnedCode>' % code)


def products(code, saved):
    return ''.join(
        '<product code="%s-%d"><servicePrice><formatted>%.2f</formatted></servicePrice><allocationDetails>%s</allocationDetails>%s</product>'
        % (code, n, o['Total'], allocation(saved['hotel'], o, saved['check_in'], saved['nights']), rules(o, o['Total'], saved['nights']))
        for n, o in enumerate(saved['offers']))


def booked(saved, bookings):
    reference = common.book(CODE, {'hotel': common.code_of(saved['hotel']), 'rooms': [o['RoomCode'] for o in saved['offers']],
                                   'total': sum(o['Total'] for o in saved['offers']),
                                   'charged_from': saved['offers'][0]['FreeUntil'] + timedelta(days=1)})
    bookings.append(reference)
    return ok('<bookings><booking><bookingCode>%s</bookingCode><bookingReferenceNumber>%s</bookingReferenceNumber>'
              '<bookingStatus>2</bookingStatus></booking></bookings><confirmationText>Booking %s confirmed</confirmationText>'
              % (reference, reference, reference))


def bookitinerary(request):
    details = request.find('bookingDetails')
    code = details.findtext('bookingCode', '')
    saved = SAVED.get(code)
    if saved is None or saved.get('booked'):
        return fail('Unknown booking code ' + code)
    if details.findtext('confirm') != 'yes':
        return ok(products(code, saved))
    prices = [float(s.findtext('testPrice')) for s in details.findall('testPricesAndAllocation/service')]
    if prices != [o['Total'] for o in saved['offers']]:
        return fail('Price changed')
    saved['booked'] = []
    return booked(saved, saved['booked'])


def confirmbooking(request):
    details = request.find('bookingDetails')
    check_in, nights, rooms = stay(details)
    h = common.hotel(details.findtext('productId'))
    offers = [common.offer(CODE, h, r.findtext('roomTypeCode'), check_in, nights, 1) if h else None
              for r in details.findall('rooms/room')]
    if not offers or None in offers:
        return fail('Allocation not available')
    return booked({'hotel': h, 'offers': offers, 'check_in': check_in, 'nights': nights}, [])


def cancelbooking(request):
    details = request.find('bookingDetails')
    reference = details.findtext('bookingCode', '')
    booking = common.BOOKINGS.get(reference)
    if booking is None or booking['supplier'] != CODE or booking['status'] != 'Confirmed':
        return fail('Booking %s cannot be cancelled' % reference)
    charge = '%.2f' % common.charge(reference)
    if details.findtext('confirm') != 'yes':
        return ok('<services><service code="%s"><cancellationPenalty><charge>%s<formatted>%s</formatted></charge>'
                  '</cancellationPenalty></service></services>' % (escape(reference), charge, charge))
    if details.findtext('testPricesAndAllocation/service/penaltyApplied') != charge:
        return fail('The penalty applied is not the cancellation charge %s' % charge)
    common.cancel(CODE, reference)
    return ok('<services><service code="%s"><cancellationPenalty><penaltyApplied>%s</penaltyApplied></cancellationPenalty>'
              '</service></services>' % (escape(reference), charge))


COMMANDS = {'searchhotels': searchhotels, 'getrooms': getrooms, 'savebooking': savebooking,
            'bookitinerary': bookitinerary, 'confirmbooking': confirmbooking, 'cancelbooking': cancelbooking}


def handle(req):
    customer = ET.fromstring(re.sub(r'<\?xml[^>]*\?>', '', req.body).strip())
    supplier = common.BACKOFFICE['suppliers'][CODE]
    if (customer.findtext('username') != supplier['UserName'] or customer.findtext('id') != common.misc_field(CODE)
            or customer.findtext('password') != hashlib.md5(supplier['Password'].encode('utf-8')).hexdigest()):
        return fail('Invalid login')
    request = customer.find('request')
    command = request.get('command') if request is not None else None
    if command not in COMMANDS:
        return fail('Unknown command %s' % command)
    return COMMANDS[command](request)
