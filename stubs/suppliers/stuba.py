"""Stand-in for the Stuba (code STU) RXL XML service, read by HotelSources/Stuba/src/Stuba.cs.

One POST endpoint (StubaUrl, /stuba/RXLServices/ASMX/XmlService.asmx) taking XML in the namespace
http://www.reservwire.com/namespace/WebServices/Xml; the root names the operation: AvailabilitySearch
(a RegionId or a HotelId; one Result, with a quote id, per room type), BookingCreate (CommitLevel
prepare: price check; confirm: book) and BookingCancel. Credentials: Authority/Org (MiscellaneousField),
User and Password. Prices are in Authority/Currency (at the back office's rate from the inventory's
currency). Answers are un-namespaced; a failure answers <Error><Message>. A confirmed booking's lead
guest is logged (stderr: the run's suppliers.log).
"""
import re
import sys
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

import common

PATH = 'stuba'
CODE = 'STU'
NS = '{http://www.reservwire.com/namespace/WebServices/Xml}'


def fail(root, message):
    return 200, 'text/xml', '<%s><Error><Message>%s</Message></Error></%s>' % (root, escape(message), root)


def find(element, path):
    return element.find('/'.join(NS + p for p in path.split('/')))


def text(element, path):
    node = find(element, path)
    return node.text if node is not None and node.text is not None else ''


def quote_id(h, o, check_in, nights, rooms):
    return '%s-%s-%s-%d-%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights, rooms)


def quote(quote_id_text):
    """The hotel, offer, check-in, nights and rooms of a quote id, or None."""
    match = re.match(r'^(\d+)-([A-Z]+)-(\d{8})-(\d+)-(\d+)$', quote_id_text)
    h = common.hotel(match.group(1)) if match else None
    if h is None:
        return None
    check_in, nights, rooms = common.parse_date(match.group(3)), int(match.group(4)), int(match.group(5))
    return h, common.offer(CODE, h, match.group(2), check_in, nights, 1), check_in, nights, rooms


def in_currency(rq, o):
    """The offer priced in the request's Authority/Currency."""
    currency = text(rq, 'Authority/Currency')
    rate = next(r['CurrentConversionFactor'] for r in common.BACKOFFICE['rates']
                if r['FromCurrency'] == o['Currency'] and r['ToCurrency'] == currency)
    return dict(o, Total=round(o['Total'] * rate, 2), Currency=currency)


def room(o, guests):
    return ('<Room><RoomType code=%s text=%s /><MealType code=%s text=%s /><Price amt="%.2f" />'
            '<CancellationPolicyStatus>Free until %s</CancellationPolicyStatus>%s</Room>'
            % (quoteattr(o['RoomCode']), quoteattr(o['RoomName']), quoteattr(o['MealCode']), quoteattr(o['MealName']),
               o['Total'], o['FreeUntil'].isoformat(), guests))


def availability(rq):
    details = find(rq, 'HotelStayDetails')
    check_in = common.parse_date(text(details, 'ArrivalDate'))
    nights = int(text(details, 'Nights'))
    rooms = len(details.findall(NS + 'Room'))
    hotel_id = text(rq, 'HotelId')
    hotels = [common.hotel(hotel_id.split('|')[-1])] if hotel_id else common.hotels_in(text(rq, 'RegionId'))
    out = []
    for h in [h for h in hotels if h]:
        results = ''.join('<Result id="%s">%s</Result>' % (quote_id(h, o, check_in, nights, rooms), room(o, '') * rooms)
                          for o in [in_currency(rq, o) for o in common.offers(CODE, h, check_in, nights, 1)])
        out.append('<HotelAvailability><Hotel id="%s" name=%s />%s</HotelAvailability>'
                   % (common.code_of(h), quoteattr(h['HotelName']), results))
    return 200, 'text/xml', ('<AvailabilitySearchResult><Currency>%s</Currency><TestMode>false</TestMode>%s</AvailabilitySearchResult>'
                             % (escape(text(rq, 'Authority/Currency')), ''.join(out)))


def booking_create(rq):
    found = quote(text(rq, 'QuoteId'))
    if found is None:
        return fail('BookingCreateResult', 'Unknown QuoteId ' + text(rq, 'QuoteId'))
    h, o, check_in, nights, rooms = found
    o = in_currency(rq, o)
    guests = [r for r in find(rq, 'HotelStayDetails').findall(NS + 'Room')]
    if len(guests) != rooms:
        return fail('BookingCreateResult', 'The quote is for %d rooms' % rooms)
    commit = text(rq, 'CommitLevel')
    status, booking_id = 'prepared', ''
    if commit == 'confirm':
        booking_id = common.book(CODE, {'hotel': common.code_of(h), 'room': o['RoomCode'], 'total': o['Total'] * rooms,
                                        'charged_from': o['FreeUntil']})
        lead = find(guests[0], 'Guests/Adult')
        sys.stderr.write('%s lead guest: %s %s\n' % (booking_id, lead.get('first'), lead.get('last')))
        status = 'confirmed'
    fees = '<CanxFees><Fee from="%s"><Amount amt="%.2f" /></Fee></CanxFees>' % (o['FreeUntil'].isoformat(), o['Total'])
    return 200, 'text/xml', (
        '<BookingCreateResult><Booking><Id>%s</Id><HotelBooking><Id>%s</Id><Status>%s</Status>%s'
        '</HotelBooking></Booking></BookingCreateResult>'
        % (booking_id, booking_id, status, ''.join(
            '<Room><RoomType text=%s /><MealType text=%s /><TotalSellingPrice amt="%.2f" />%s</Room>'
            % (quoteattr(o['RoomName']), quoteattr(o['MealName']), o['Total'], fees) for _ in range(rooms))))


def booking_cancel(rq):
    reference = text(rq, 'BookingId')
    charge = common.charge(reference)
    if not common.cancel(CODE, reference):
        return fail('BookingCancelResult', 'Booking %s cannot be cancelled' % reference)
    return 200, 'text/xml', ('<BookingCancelResult><Booking><Id>%s</Id><HotelBooking><Id>%s</Id><Status>cancelled</Status>'
                             '</HotelBooking><Charge><TotalSellingPrice amt="%.2f" /></Charge></Booking></BookingCancelResult>'
                             % (escape(reference), escape(reference), charge))


OPERATIONS = {'AvailabilitySearch': availability, 'BookingCreate': booking_create, 'BookingCancel': booking_cancel}


def handle(req):
    rq = ET.fromstring(re.sub(r'<\?xml[^>]*\?>', '', req.body).strip())
    operation = rq.tag.replace(NS, '')
    root = operation + 'Result'
    if (not common.credentials_ok(CODE, text(rq, 'Authority/User'), text(rq, 'Authority/Password'))
            or text(rq, 'Authority/Org') != common.misc_field(CODE)):
        return fail(root, 'Invalid authority')
    if operation not in OPERATIONS:
        return fail(root, 'Unknown request ' + operation)
    return OPERATIONS[operation](rq)
