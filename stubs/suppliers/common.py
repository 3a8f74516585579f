"""Shared part of the supplier stand-ins (stubs/suppliers/server.py): the inventory, credentials,
prices and bookings every supplier module answers from."""
import base64
import itertools
import json
import os
import threading
from datetime import date, datetime, timedelta

STUBS = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
with open(os.path.join(STUBS, 'inventory.json')) as f:
    INVENTORY = json.load(f)
with open(os.path.join(STUBS, 'backoffice.json')) as f:
    BACKOFFICE = json.load(f)


def credentials_ok(code, user, password):
    """True when user and password are the back office's credentials of supplier code (e.g. 'DOW')."""
    supplier = BACKOFFICE['suppliers'][code]
    return supplier['UserName'] == user and supplier['Password'] == password


def basic_auth_ok(code, headers):
    """True when the request's Basic Authorization header holds supplier code's credentials."""
    auth = headers.get('Authorization') or ''
    try:
        user, _, password = base64.b64decode(auth.split(' ', 1)[1]).decode('utf-8').partition(':')
    except (IndexError, ValueError):
        return False
    return credentials_ok(code, user, password)


def misc_field(code):
    """The back office's MiscellaneousField of supplier code (client id, context, org...)."""
    return BACKOFFICE['suppliers'][code]['MiscellaneousField']


def city(city_code):
    """The inventory city whose CityCode is city_code, or None."""
    return next((c for c in INVENTORY['cities'] if c['CityCode'] == str(city_code)), None)


def hotels_in(city_code):
    c = city(city_code)
    return [h for h in INVENTORY['hotels'] if c and h['GTCityId'] == c['GTCityId']]


def hotel(hotel_code):
    """The inventory hotel whose code (its GTHotelId) is hotel_code, or None."""
    return next((h for h in INVENTORY['hotels'] if str(h['GTHotelId']) == str(hotel_code)), None)


def code_of(h):
    return str(h['GTHotelId'])


def parse_date(text):
    """A date from 'yyyy-mm-dd', 'dd/mm/yyyy' or the start of an ISO date-time."""
    text = text.strip()
    for fmt in ('%Y-%m-%d', '%d/%m/%Y', '%d-%m-%Y', '%Y%m%d'):
        try:
            return datetime.strptime(text[:10] if fmt != '%Y%m%d' else text[:8], fmt).date()
        except ValueError:
            pass
    raise ValueError('not a date: ' + text)


def offers(code, h, check_in, nights, rooms=1):
    """The rooms supplier code offers at hotel h: one offer per inventory room type, each with the
    total for all nights and rooms, the nightly price of one room, and the last free-cancellation day."""
    result = []
    for room in INVENTORY['rooms']:
        nightly = round(h['Rate'] * room['Factor'] * INVENTORY['supplierFactor'][code], 2)
        result.append({
            'RoomCode': room['RoomCode'], 'RoomName': room['RoomName'],
            'MealCode': room['MealCode'], 'MealName': room['MealName'],
            'Nightly': nightly, 'Total': round(nightly * nights * rooms, 2),
            'Currency': INVENTORY['currency'],
            'FreeUntil': check_in - timedelta(days=INVENTORY['freeCancellationDaysBeforeCheckIn']),
        })
    return result


def offer(code, h, room_code, check_in, nights, rooms=1):
    return next((o for o in offers(code, h, check_in, nights, rooms) if o['RoomCode'] == room_code), None)


_lock = threading.Lock()
_numbers = itertools.count(1)
BOOKINGS = {}


def book(code, details):
    """Keeps a booking and returns its new reference, e.g. 'DOW-000001'."""
    with _lock:
        reference = '%s-%06d' % (code, next(_numbers))
        BOOKINGS[reference] = dict(details, supplier=code, status='Confirmed')
        return reference


def charge(reference):
    """What cancelling a kept booking costs today: its total from its charged_from day on, else (or
    for an unknown reference) nothing."""
    booking = BOOKINGS.get(reference)
    return booking['total'] if booking and date.today() >= booking.get('charged_from', date.max) else 0.0


def cancel(code, reference):
    """True the first time a booking of supplier code is cancelled; False if unknown or cancelled."""
    with _lock:
        booking = BOOKINGS.get(reference)
        if booking is None or booking['supplier'] != code or booking['status'] != 'Confirmed':
            return False
        booking['status'] = 'Cancelled'
        return True
