"""Stand-in for TBO's SOAP 1.2 hotel API (hotelapi_v7/hotelservice.svc), as read by
HotelSources/TBO/src/TBO.cs: HotelSearch, AvailableHotelRooms, AvailabilityAndPricing, HotelBook,
HotelCancel and HotelBookingDetail, chosen by the WS-Addressing Action, credentials in the
hot:Credentials header. Every answer carries Status/StatusCode, 01 meaning success; an unknown action
answers 02. Children are priced only at the rate check (AvailabilityAndPricing): each adds CHILD_NIGHT a
night to its room, which that answer reports as a price change, with the rooms at their new price and a
hotel norm saying so (no norms without children)."""
import itertools
import threading
import xml.etree.ElementTree as ET
from datetime import timedelta

import common

PATH = 'tbo'
CODE = 'TBO'
HOT = '{http://TekTravel/HotelBookingApi}'
CHILD_NIGHT = 10.0
SESSIONS = {}
_sessions = itertools.count(1)
_lock = threading.Lock()


def answer(method, root, body, code='01', text='Successful'):
    return 200, 'application/soap+xml; charset=utf-8', (
        '<s:Envelope xmlns:s="http://www.w3.org/2003/05/soap-envelope" xmlns:a="http://www.w3.org/2005/08/addressing"><s:Header>'
        '<a:Action s:mustUnderstand="1">http://TekTravel/HotelBookingApi/IHotelService/%sResponse</a:Action></s:Header>'
        '<s:Body xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
        '<%s xmlns="http://TekTravel/HotelBookingApi"><Status><StatusCode>%s</StatusCode><Description>%s</Description></Status>%s</%s>'
        '</s:Body></s:Envelope>' % (method, root, code, text, body, root))


def rooms_of(session):
    """Per requested room, the hotel's offers, each with its RoomIndex (unique in the session)."""
    offers = common.offers(CODE, session['hotel'], session['check_in'], session['nights'])
    return [[(r * len(offers) + k + 1, o) for k, o in enumerate(offers)] for r in range(session['rooms'])]


def policy(session, o):
    return ('<CancelPolicies PolicyFormat="Nodes"><CancelPolicy RoomTypeName="%s" FromDate="%sT00:00:00" ToDate="%sT23:59:59" '
            'ChargeType="Percentage" CancellationCharge="100" Currency="GBP" PrefCancellationCharge="100" PrefCurrency="GBP" />'
            '<NoShowPolicy RoomTypeName="%s" FromDate="%sT00:00:00" ToDate="%sT23:59:59" ChargeType="Percentage" CancellationCharge="100" '
            'Currency="GBP" PrefCancellationCharge="100" PrefCurrency="GBP" />'
            '<DefaultPolicy>Cancellations after the free period are charged in full.</DefaultPolicy></CancelPolicies>'
            % (o['RoomName'], o['FreeUntil'] + timedelta(days=1), session['check_in'], o['RoomName'], session['check_in'],
               session['check_in'] + timedelta(days=session['nights'])))


def child_charge(session, index):
    """What the children of the requested room of a RoomIndex add to its stay."""
    return session['children'][(index - 1) // len(common.INVENTORY['rooms'])] * CHILD_NIGHT * session['nights']


def hotel_room(session, i, o, total):
    return ('<HotelRoom><RoomIndex>%d</RoomIndex><RoomTypeName>%s</RoomTypeName><Inclusion>%s</Inclusion><RoomTypeCode>%s</RoomTypeCode>'
            '<RatePlanCode>%s-%s</RatePlanCode><RoomRate AgentMarkUp="0.00" Currency="GBP" RoomFare="%.2f" RoomTax="0.00" '
            'TotalFare="%.2f" PrefPrice="%.2f" PrefCurrency="GBP" />%s</HotelRoom>'
            % (i, o['RoomName'], o['MealName'], o['RoomCode'], o['RoomCode'], o['MealCode'], total, total, total, policy(session, o)))


def hotel_rooms(session):
    return ''.join(hotel_room(session, i, o, o['Total']) for room in rooms_of(session) for i, o in room)


def search(op):
    check_in, check_out = common.parse_date(op.findtext(HOT + 'CheckInDate')), common.parse_date(op.findtext(HOT + 'CheckOutDate'))
    rooms = int(op.findtext(HOT + 'NoOfRooms'))
    with _lock:
        session_id = 'TBOSESSION%06d' % next(_sessions)
    results = ''
    for index, h in enumerate(common.hotels_in(op.findtext(HOT + 'CityId')), 1):
        SESSIONS[(session_id, str(index))] = {'hotel': h, 'check_in': check_in, 'nights': (check_out - check_in).days, 'rooms': rooms,
                                              'children': [int(g.get('ChildCount')) for g in op.iter(HOT + 'RoomGuest')]}
        offers = common.offers(CODE, h, check_in, (check_out - check_in).days, rooms)
        results += ('<HotelResult><ResultIndex>%d</ResultIndex><HotelInfo><HotelCode>%s</HotelCode><HotelName>%s</HotelName>'
                    '<HotelPicture /><HotelAddress>%s</HotelAddress><Rating>%s</Rating></HotelInfo><MinHotelPrice Currency="GBP" '
                    'OriginalPrice="%.2f" PrefPrice="%.2f" PrefCurrency="GBP" /><RoomDetails>%s</RoomDetails></HotelResult>'
                    % (index, common.code_of(h), h['HotelName'], h['Address'], ['OneStar', 'TwoStar', 'ThreeStar', 'FourStar', 'FiveStar'][int(h['StarRating']) - 1],
                       min(o['Total'] for o in offers), min(o['Total'] for o in offers), ''.join('<Room RoomType="%s" />' % o['RoomName'] for o in offers)))
    if not results:
        return answer('HotelSearch', 'HotelSearchResponse', '', '02', 'No hotels found')
    return answer('HotelSearch', 'HotelSearchResponse', '<SessionId>%s</SessionId><HotelResultList>%s</HotelResultList>' % (session_id, results))


def session_of(op):
    session = SESSIONS.get((op.findtext(HOT + 'SessionId'), op.findtext(HOT + 'ResultIndex')))
    return session if session and op.findtext(HOT + 'HotelCode') in (None, common.code_of(session['hotel'])) else None


def rooms(op):
    session = session_of(op)
    if session is None:
        return answer('AvailableHotelRooms', 'HotelRoomAvailabilityResponse', '', '02', 'Session expired')
    combinations = ''.join('<RoomCombination>%s</RoomCombination>' % ''.join('<RoomIndex>%d</RoomIndex>' % room[k][0] for room in rooms_of(session))
                           for k in range(len(common.INVENTORY['rooms'])))
    return answer('AvailableHotelRooms', 'HotelRoomAvailabilityResponse', '<ResultIndex>%s</ResultIndex><HotelRooms>%s</HotelRooms>'
                  '<OptionsForBooking><FixedFormat>false</FixedFormat>%s</OptionsForBooking>'
                  % (op.findtext(HOT + 'ResultIndex'), hotel_rooms(session), combinations))


def chosen(op):
    """The session of a request and the offers of its RoomIndex values; (None, None) unless every
    RoomIndex is one the session offered."""
    session = session_of(op)
    offered = dict(i for room in rooms_of(session) for i in room) if session else {}
    indexes = [int(i.text) for i in op.iter(HOT + 'RoomIndex')]
    if session is None or not indexes or any(i not in offered for i in indexes):
        return None, None
    return session, [offered[i] for i in indexes]


def pricing(op):
    session, offers = chosen(op)
    if session is None:
        return answer('AvailabilityAndPricing', 'AvailabilityAndPricingResponse', '', '02', 'Rooms no longer available')
    indexes = [int(i.text) for i in op.iter(HOT + 'RoomIndex')]
    changed = any(child_charge(session, i) for i in indexes)
    rooms = ''.join(hotel_room(session, i, o, o['Total'] + child_charge(session, i)) for i, o in zip(indexes, offers))
    return answer('AvailabilityAndPricing', 'AvailabilityAndPricingResponse', '<ResultIndex>%s</ResultIndex>'
                  '<PriceVerification Status="Successful" PriceChanged="%s" AvailableOnNewPrice="%s">%s</PriceVerification>'
                  '<HotelCancellationPolicies>%s%s</HotelCancellationPolicies>'
                  % (op.findtext(HOT + 'ResultIndex'), str(changed).lower(), str(changed).lower(), '<HotelRooms>%s</HotelRooms>' % rooms if changed else '',
                     '<HotelNorms>Children are charged %.2f a night.</HotelNorms>' % CHILD_NIGHT if changed else '', policy(session, offers[0])))


def book(op):
    session, offers = chosen(op)
    if session is None:
        return answer('HotelBook', 'HotelBookResponse', '', '02', 'Rooms no longer available')
    reference = common.book(CODE, {'hotel': common.code_of(session['hotel']), 'client': op.findtext(HOT + 'ClientReferenceNumber'),
                                   'rooms': [o['RoomName'] for o in offers], 'check_in': session['check_in'],
                                   'nights': session['nights']})
    return answer('HotelBook', 'HotelBookResponse', '<VoucherStatus>false</VoucherStatus><BookingStatus>Confirmed</BookingStatus>'
                  '<ConfirmationNo>%s</ConfirmationNo><BookingId>%s</BookingId><PriceChange Status="false" />' % (reference, reference[4:]))


def detail(op):
    """The kept booking of a ConfirmationNo or ClientReferenceNumber."""
    key = op.findtext(HOT + 'ConfirmationNo') or op.findtext(HOT + 'ClientReferenceNumber')
    found = next(((r, b) for r, b in common.BOOKINGS.items() if b['supplier'] == CODE and key in (r, b['client'])), None)
    if not key or found is None:
        return answer('HotelBookingDetail', 'HotelBookingDetailResponse', '', '02', 'Booking not found')
    reference, b = found
    return answer('HotelBookingDetail', 'HotelBookingDetailResponse', '<BookingDetail BookingId="%s" ConfirmationNo="%s" BookingStatus="%s">'
                  '<HotelName>%s</HotelName><CheckInDate>%sT00:00:00</CheckInDate><CheckOutDate>%sT00:00:00</CheckOutDate>%s</BookingDetail>'
                  % (reference[4:], reference, b['status'], common.hotel(b['hotel'])['HotelName'], b['check_in'],
                     b['check_in'] + timedelta(days=b['nights']), ''.join('<HotelRoom><RoomTypeName>%s</RoomTypeName></HotelRoom>' % r for r in b['rooms'])))


def cancel(op):
    if not common.cancel(CODE, op.findtext(HOT + 'ConfirmationNo')):
        return answer('HotelCancel', 'HotelCancelResponse', '<RequestStatus>Rejected</RequestStatus>', '02', 'Booking not found or already cancelled')
    return answer('HotelCancel', 'HotelCancelResponse', '<ChangeRequestId>1</ChangeRequestId><RequestStatus>Processed</RequestStatus>')


def handle(req):
    root = ET.fromstring(req.body.encode('utf-8'))
    header = root.find('{http://www.w3.org/2003/05/soap-envelope}Header')
    method = header.findtext('{http://www.w3.org/2005/08/addressing}Action').rsplit('/', 1)[-1]
    credentials = header.find(HOT + 'Credentials')
    op = next(iter(root.find('{http://www.w3.org/2003/05/soap-envelope}Body')))
    if not common.credentials_ok(CODE, credentials.get('UserName'), credentials.get('Password')):
        return answer(method, method + 'Response', '', '02', 'Login Failed')
    handlers = {'HotelSearch': search, 'AvailableHotelRooms': rooms, 'AvailabilityAndPricing': pricing, 'HotelBook': book,
                'HotelCancel': cancel, 'HotelBookingDetail': detail}
    if method not in handlers:
        return answer(method, method + 'Response', '', '02', 'Unknown action ' + method)
    return handlers[method](op)
