"""Stand-in for Lanvano's SOAP 1.2 interface (MSIv7), as read by
HotelSources/Lanvano/src/Lanvano.cs: hotelSearchRequest, hotelBookingRequest and
cancellationRequest, answered un-namespaced inside the SOAP envelope, errors in <errors>."""
import xml.etree.ElementTree as ET
from datetime import date, timedelta

import common

PATH = 'lanvano'
CODE = 'MIK'
MEALS = {'RO': 'RO', 'BB': 'RB', 'HB': 'HB', 'FB': 'FB', 'AI': 'AI'}


def envelope(body):
    return 200, 'application/soap+xml; charset=utf-8', (
        '<soap:Envelope xmlns:soap="http://www.w3.org/2003/05/soap-envelope"><soap:Body>%s</soap:Body></soap:Envelope>' % body)


def error(root, text):
    return envelope('<%s><errors><error><code>1</code><description>%s</description></error></errors></%s>' % (root, text, root))


def search(op):
    criteria = op.find('hotelSearchCriteria')
    check_in = common.parse_date(criteria.findtext('stayPeriod/checkinDate'))
    nights = int(criteria.findtext('stayPeriod/numberOfNights'))
    numbers = [r.findtext('roomNo') for r in criteria.findall('rooms/room')]
    codes = [c.text for c in criteria.findall('destination/hotelRefs/productCodes/productCode')]
    found = [common.hotel(c) for c in codes] if codes else common.hotels_in(criteria.findtext('destination/cityNumbers/cityNumber'))
    hotels = ''
    for h in (h for h in found if h):
        code, city = common.code_of(h), next(c for c in common.INVENTORY['cities'] if c['GTCityId'] == h['GTCityId'])
        options = ''
        for o in common.offers(CODE, h, check_in, nights):
            # A cancel costs the first night after the free-cancellation day, the full stay (a fixed amount) from the day before check-in.
            options += ('<roomOption roomTypeCode="%s"><rateIdentifier>%s-%s-%s</rateIdentifier><roomDescription>%s</roomDescription>'
                        '<roomTotalPrice priceType="total"><price>%.2f</price></roomTotalPrice><availabilityStatus>1</availabilityStatus>'
                        '<cancellationPolicies refundable="true"><cancellationPolicy><appliesFrom>%s</appliesFrom><fullStay>false</fullStay>'
                        '<cancellationCharge><amount>%.2f</amount></cancellationCharge></cancellationPolicy><cancellationPolicy>'
                        '<appliesFrom>%s</appliesFrom><fullStay>true</fullStay><cancellationCharge><amount>%.2f</amount></cancellationCharge>'
                        '</cancellationPolicy></cancellationPolicies>'
                        '<mealBasis mealBasisCode="%s"><includedMeals><includedMeal><mealID>1</mealID><mealType>%s</mealType>'
                        '<description>%s</description></includedMeal></includedMeals></mealBasis><roomNumbers>%s</roomNumbers></roomOption>'
                        % (o['RoomCode'], code, o['RoomCode'], o['MealCode'], o['RoomName'], o['Total'],
                           o['FreeUntil'] + timedelta(days=1), o['Nightly'], check_in - timedelta(days=1), o['Total'], MEALS[o['MealCode']], o['MealCode'], o['MealName'],
                           ''.join('<roomNumber>%s</roomNumber>' % n for n in numbers)))
        hotels += ('<hotel><productCode>%s</productCode><currencyCode>%s</currencyCode><hotelInfo><hotelName>%s</hotelName>'
                   '<category>Hotel</category><starRating>%s*</starRating><cityName>%s</cityName></hotelInfo>'
                   '<roomOptions>%s</roomOptions></hotel>' % (code, common.INVENTORY['currency'], h['HotelName'], h['StarRating'],
                                                             city['CityName'], options))
    return envelope('<hotelSearchResponse><hotels>%s</hotels></hotelSearchResponse>' % hotels)


def booking(op):
    b = op.find('booking')
    item = b.find('items/item')
    stay = item.find('hotel/stayPeriod')
    rooms = [{'roomTypeCode': r.get('roomTypeCode'), 'rateIdentifier': r.findtext('rateIdentifier')}
             for r in item.findall('hotel/rooms/room')]
    h = common.hotel(item.findtext('productCode'))
    if h is None:
        return error('hotelBookingResponse', 'unknown product')
    # Each room must be an option of the hotel for the stay, at its price.
    check_in, nights = common.parse_date(stay.findtext('checkinDate')), int(stay.findtext('numberOfNights'))
    offered = [('%s-%s-%s' % (common.code_of(h), o['RoomCode'], o['MealCode']), o['RoomCode'], '%.2f' % o['Total'])
               for o in common.offers(CODE, h, check_in, nights)]
    given = [(r.findtext('rateIdentifier'), r.get('roomTypeCode'), r.findtext('roomTotalPrice')) for r in item.findall('hotel/rooms/room')]
    if not given or check_in < date.today() or nights < 1 or any(g not in offered for g in given):
        return error('hotelBookingResponse', 'room option not available for that stay and price')
    reference = common.book(CODE, {'hotel': item.findtext('productCode'), 'check_in': stay.findtext('checkinDate'),
                                   'nights': stay.findtext('numberOfNights'), 'rooms': rooms})
    return envelope('<hotelBookingResponse><booking bookingReference="%s" currencyCode="%s"><status>OK</status></booking>'
                    '</hotelBookingResponse>' % (reference, b.get('currencyCode')))


def cancellation(op):
    reference = op.findtext('bookingReference')
    if not common.cancel(CODE, reference):
        return error('cancellationResponse', 'booking not found or already cancelled')
    return envelope('<cancellationResponse><cancelledTours><cancelledTour><cancellationReference>CX-%s</cancellationReference>'
                    '<status>Cancelled</status></cancelledTour></cancelledTours></cancellationResponse>' % reference)


def handle(req):
    root = ET.fromstring(req.body.encode('utf-8'))
    op = next(iter(root.find('{http://www.w3.org/2003/05/soap-envelope}Body')))
    answer = op.tag.replace('Request', 'Response')
    if not common.credentials_ok(CODE, op.findtext('requestAuditInfo/agentCode'), op.findtext('requestAuditInfo/requestPassword')):
        return error(answer, 'invalid agent code or password')
    return {'hotelSearchRequest': search, 'hotelBookingRequest': booking, 'cancellationRequest': cancellation}[op.tag](op)
