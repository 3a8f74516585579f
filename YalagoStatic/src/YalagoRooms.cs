/// <summary>
/// Room of an establishment in a search response; no member is read yet.
/// </summary>
public class Room
{
}

/// <summary>
/// Extra establishment details of a search response; no member is read yet.
/// </summary>
public class Establishmentinfo
{
}

/// <summary>
/// Room of a booking; no member is read yet.
/// </summary>
public class Rooms
{
}
