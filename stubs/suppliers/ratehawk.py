"""Stand-in for the RateHawk (code RHK) JSON API, read by HotelSources/RateHawk/src/RateHawk.cs.

Basic authentication; JSON answered compactly (the adapter looks for "total_hotels":0):
POST /ratehawk/api/b2b/v2/hotel/rates (search, JSON body), GET v2/region/hotel/list?data=,
GET v2/hotelpage/<hotel id>?data= (rates of one hotel), POST v3/hotel/info/ (images, amenities),
POST v2/order/reserve, GET v2/order/status?data= (answers "ok" at once), GET v2/order/cancel?data=.
A wrong user or password answers 401 with an "errors" key, which the adapter treats as a failure.
"""
import json
import threading
from datetime import timedelta

import common

PATH = 'ratehawk'
CODE = 'RHK'
ORDERS = {}     # partner_order_id -> common booking reference
_lock = threading.Lock()


def answer(obj, status=200):
    return status, 'application/json', json.dumps(obj, separators=(',', ':'))


def stay(data):
    check_in = common.parse_date(data['checkin'])
    return check_in, (common.parse_date(data['checkout']) - check_in).days, len(data.get('guests') or [1])


def book_hash(h, o, check_in, nights, rooms):
    return 'h-%s-%s-%s-%d-%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights, rooms)


def at(day):
    return day.isoformat() + 'T00:00:00'


def rates(h, check_in, nights, rooms):
    """One rate per inventory room type: free cancellation until the last free day; from then on each
    day until check-in charges one night more (up to the stay), and from check-in the stay."""
    out = []
    for o in common.offers(CODE, h, check_in, nights, rooms):
        first = o['FreeUntil'] + timedelta(days=1)
        charged_from = at(first)
        policies = [{'start_at': None, 'end_at': charged_from, 'penalty': {'amount': '0.00'}}]
        policies += [{'start_at': at(first + timedelta(days=d)), 'end_at': at(first + timedelta(days=d + 1)),
                      'penalty': {'amount': '%.2f' % min(o['Nightly'] * rooms * (d + 1), o['Total'])}}
                     for d in range((check_in - first).days)]
        policies.append({'start_at': at(check_in), 'end_at': None, 'penalty': {'amount': '%.2f' % o['Total']}})
        out.append({
            'book_hash': book_hash(h, o, check_in, nights, rooms),
            'room_name': o['RoomName'],
            'meal': 'nomeal' if o['MealCode'] == 'RO' else 'breakfast',
            'rate_price': '%.2f' % o['Total'],
            'rate_currency': o['Currency'],
            'non_refundable': False,
            'cancellation_info': {
                'free_cancellation_before': charged_from,
                'policies': policies},
            'payment_options': {'payment_types': [{'tax_data': {'taxes': []}}]},
        })
    return out


def hotels_result(hotels, data):
    check_in, nights, rooms = stay(data)
    found = [{'id': common.code_of(h), 'rates': rates(h, check_in, nights, rooms)} for h in hotels if h]
    return answer({'debug': None, 'status': 'ok', 'result': {'hotels': found, 'total_hotels': len(found)}})


def search(data):
    if data.get('ids'):
        hotels = [common.hotel(c) for c in data['ids']]
    else:
        hotels = common.hotels_in(data.get('region_id', ''))
    return hotels_result(hotels, data)


def hotel_info(data):
    h = common.hotel(data.get('id'))
    if not h:
        return answer({'status': 'error', 'errors': 'hotel not found'}, 400)
    return answer({'status': 'ok', 'data': {
        'images': ['https://images.example/%s/{size}/main.jpg' % common.code_of(h)],
        'amenity_groups': [{'group_name': 'Room', 'amenities': ['Air conditioning']},
                           {'group_name': 'General', 'amenities': ['Restaurant']}]}})


def reserve(data):
    try:
        _, code, room_code, day, nights, rooms = data['book_hash'].split('-')
        o = common.offer(CODE, common.hotel(code), room_code, common.parse_date(day), int(nights), int(rooms))
    except (KeyError, ValueError, TypeError):
        o = None
    if not o or len(data.get('rooms') or []) != int(rooms):
        return answer({'status': 'error', 'errors': 'book_hash is not valid'}, 400)
    reference = common.book(CODE, {'hotel': code, 'room': room_code, 'checkIn': day, 'nights': int(nights),
                                   'partner_order_id': data.get('partner_order_id'), 'total': o['Total'],
                                   'charged_from': o['FreeUntil'] + timedelta(days=1)})
    with _lock:
        ORDERS[data.get('partner_order_id')] = reference
    return answer({'status': 'ok', 'result': {'partner_order_id': data.get('partner_order_id'),
                                              'order_id': reference.split('-')[1]}})


def status(data):
    reference = ORDERS.get(data.get('partner_order_id'))
    if not reference:
        return answer({'status': 'error', 'errors': 'order not found'}, 400)
    return answer({'status': 'ok', 'result': {'status': 'ok', 'partner_order_id': data['partner_order_id'],
                                              'order_id': reference.split('-')[1]}})


def cancel(data):
    reference = next((r for p, r in ORDERS.items() if p.upper() == str(data.get('partner_order_id')).upper()), None)
    charge = common.charge(reference)
    if not reference or not common.cancel(CODE, reference):
        return answer({'status': 'error', 'errors': 'order cannot be cancelled'}, 400)
    return answer({'status': 'ok', 'result': {'success': True, 'amount_payable': '%.2f' % charge}})


def handle(req):
    if not common.basic_auth_ok(CODE, req.headers):
        return answer({'status': 'error', 'errors': 'invalid_auth'}, 401)
    method = req.path.split('/api/b2b/', 1)[-1].split('/', 1)[-1].strip('/')
    data = json.loads(req.body if req.method == 'POST' else (req.query.get('data') or '{}'))
    if method == 'hotel/rates':
        return search(data)
    if method == 'region/hotel/list':
        return answer({'status': 'ok', 'result': {'ids': [common.code_of(h) for h in common.hotels_in(data.get('region_id', ''))]}})
    if method.startswith('hotelpage/'):
        return hotels_result([common.hotel(method.split('/', 1)[1])], data)
    if method == 'hotel/info':
        return hotel_info(data)
    if method == 'order/reserve':
        return reserve(data)
    if method == 'order/status':
        return status(data)
    if method == 'order/cancel':
        return cancel(data)
    return answer({'status': 'error', 'errors': 'unknown method ' + method}, 400)
