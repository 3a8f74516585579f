"""Stand-in for the ASA (code ASA) hostConnect XML API, read by HotelSources/ASA/src/ASA.cs.

One POST endpoint (ASAUrl, /asa/iComNXLive/servlet/conn) taking plain XML <Request> whose child names
the operation: OptionInfoRequest (search and price: one <Option> per hotel and room type, prices in
minor units), AddServiceRequest (book) and DeleteServiceRequest (cancel). Credentials: AgentID and
Password; a failure answers an ErrorReply (the adapter fails any answer containing "Error").
"""
import re
import xml.etree.ElementTree as ET
from datetime import timedelta
from xml.sax.saxutils import escape

import common

PATH = 'asa'
CODE = 'ASA'


def parse(body):
    """The request element, without the XML declaration and DOCTYPE the adapter may send."""
    return ET.fromstring(re.sub(r'<\?xml[^>]*\?>|<!DOCTYPE[^>]*>', '', body).strip())


def fail(message):
    return 200, 'text/xml', '<Reply><ErrorReply><Error>%s</Error></ErrorReply></Reply>' % escape(message)


def option_code(city_code, h, o):
    return '%sAC%s%s' % (city_code, common.code_of(h), o['RoomCode'])


def option_info(rq):
    """Options of the city (Opt '<city>AC????????????') or of one hotel (Opt '<hotel>??????')."""
    opt = rq.findtext('Opt', '').rstrip('?')
    date_from = common.parse_date(rq.findtext('DateFrom'))
    nights = (common.parse_date(rq.findtext('DateTo')) - date_from).days + 1
    rooms = len(rq.findall('RoomConfigs/RoomConfig')) or 1
    if opt.endswith('AC'):
        city = common.city(opt[:-2])
        hotels = common.hotels_in(opt[:-2])
    else:
        hotels = [h for h in [common.hotel(opt)] if h]
        city = next((c for c in common.INVENTORY['cities'] if hotels and c['GTCityId'] == hotels[0]['GTCityId']), None)
    out = []
    for h in hotels:
        for o in sorted(common.offers(CODE, h, date_from, nights, rooms), key=lambda o: o['Total']):
            price = int(round(o['Total'] * 100))
            out.append(
                '<Option><Opt>%s</Opt><OptGeneral><SupplierId>%s</SupplierId>'
                '<MoreInformationURL>http://127.0.0.1:8742/asa/info?%s</MoreInformationURL>'
                '<SupplierName>%s</SupplierName><ClassDescription>%s Star</ClassDescription>'
                '<Address1>%s</Address1><Address3>%s</Address3><Address4>%s</Address4>'
                '<Description>%s</Description><Comment>%s</Comment></OptGeneral>'
                '<OptStayResults><Currency>%s</Currency><AgentPrice>%d</AgentPrice><TotalPrice>%d</TotalPrice>'
                '<CancelHours>%d</CancelHours><CancelPolicies><CancelPenalty><Deadline><DeadlineDateTime>%sT00:00:00'
                '</DeadlineDateTime></Deadline></CancelPenalty></CancelPolicies></OptStayResults></Option>'
                % (option_code(city['CityCode'], h, o), common.code_of(h), common.code_of(h), escape(h['HotelName']),
                   h['StarRating'], escape(h['Address']), escape(city['CityName']), escape(city['CountryName']),
                   escape(o['MealName']), escape(o['RoomName']), o['Currency'], price, price,
                   (date_from - o['FreeUntil']).days * 24, o['FreeUntil'].isoformat()))
    return 200, 'text/xml', '<Reply><OptionInfoReply>%s</OptionInfoReply></Reply>' % ''.join(out)


def add_service(rq):
    match = re.match(r'^(\d+)AC(\d+)([A-Z]+)$', rq.findtext('Opt', ''))
    h = common.hotel(match.group(2)) if match else None
    if h is None:
        return fail('Unknown option ' + rq.findtext('Opt', ''))
    date_from = common.parse_date(rq.findtext('DateFrom'))
    nights = int(rq.findtext('SCUqty'))
    rooms = len(rq.findall('RoomConfigs/RoomConfig'))
    o = common.offer(CODE, h, match.group(3), date_from, nights, rooms)
    reference = common.book(CODE, {'hotel': common.code_of(h), 'room': o['RoomCode'], 'total': o['Total'],
                                   'name': rq.findtext('NewBookingInfo/Name')})
    return 200, 'text/xml', ('<Reply><AddServiceReply><BookingId>%s</BookingId><Ref>%s</Ref><ServiceLineId>1</ServiceLineId>'
                             '<Status>OK</Status></AddServiceReply></Reply>' % (reference.split('-')[1], reference))


def delete_service(rq):
    reference = rq.findtext('Ref', '')
    if not common.cancel(CODE, reference):
        return fail('Booking %s cannot be cancelled' % reference)
    return 200, 'text/xml', ('<Reply><DeleteServiceReply><BookingId>%s</BookingId><Ref>%s</Ref><ServiceLineId>%s</ServiceLineId>'
                             '</DeleteServiceReply></Reply>' % (reference.split('-')[1], escape(reference),
                                                                escape(rq.findtext('ServiceLineId', ''))))


OPERATIONS = {'OptionInfoRequest': option_info, 'AddServiceRequest': add_service, 'DeleteServiceRequest': delete_service}


def handle(req):
    rq = parse(req.body)[0]
    if not common.credentials_ok(CODE, rq.findtext('AgentID'), rq.findtext('Password')):
        return fail('Invalid AgentID or Password')
    if rq.tag not in OPERATIONS:
        return fail('Unknown request ' + rq.tag)
    return OPERATIONS[rq.tag](rq)
