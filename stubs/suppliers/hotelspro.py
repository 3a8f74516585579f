"""Stand-in for the HotelsPro (code PRO) JSON API, read by HotelSources/HotelsPro/src/HotelsProSupplier.cs

One operation: GET /hotelspro/search/?pax=..&checkin=..&checkout=..&{hotel_code=|destination_code=}..
with Basic authentication, answered {"currency", "hotels": [{"hotel_code", "rooms": [...]}]}; each room
price is the total of the stay for every room asked for (one pax parameter per room). A wrong user
or password answers {"error": ...}.
"""
import json

import common

PATH = 'hotelspro'
CODE = 'PRO'


def answer(obj, status=200):
    return status, 'application/json', json.dumps(obj)


def search(q, rooms):
    check_in = common.parse_date(q['checkin'])
    nights = (common.parse_date(q['checkout']) - check_in).days
    if q.get('hotel_code'):
        hotels = [common.hotel(c) for c in q['hotel_code'].split(',')]
    else:
        hotels = common.hotels_in(q.get('destination_code', ''))
    return answer({'currency': common.INVENTORY['currency'], 'hotels': [
        {'hotel_code': common.code_of(h), 'rooms': [
            {'room_code': '%s-%s' % (o['RoomCode'], o['MealCode']), 'room_name': o['RoomName'], 'meal': o['MealCode'],
             'price': o['Total'], 'free_cancellation_before': o['FreeUntil'].isoformat()}
            for o in common.offers(CODE, h, check_in, nights, rooms)]}
        for h in hotels if h]})


def handle(req):
    if not common.basic_auth_ok(CODE, req.headers):
        return answer({'error': 'Invalid credentials'}, 401)
    if req.path.rstrip('/').endswith('/search'):
        return search(req.query, len(req.queries['pax']))
    return answer({'error': 'unknown operation ' + req.path}, 404)
