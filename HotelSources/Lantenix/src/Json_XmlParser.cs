/*
 * Maps two XML response shapes onto plain classes for System.Xml.Serialization.XmlSerializer. The
 * first is an availability result rooted at HotelResults, where each respuesta nests param, hotls,
 * hot, res, pax and hab down to reg rate lines. The second is a details result whose parametros
 * element holds cancellation rules and a hotel description. The two shapes meet in Respuesta,
 * which declares both param and parametros, so whichever element a response contains is filled and
 * the other stays null. Tag strings must match the incoming XML exactly, case included; a mismatch
 * raises no error and leaves the property at its default, and elements with no matching member are
 * skipped.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelSources
{
    #region Lantenix
    
    /// <summary>
    /// Has no serialization attributes, so XmlSerializer would use FileBookingId and BookingId as
    /// element names; no other type in this file refers to it.
    /// </summary>
    public class test
    {
        public string FileBookingId { get; set; }
        public string BookingId { get; set; }
    }

    #region Lantenix GetHotelAvailability search response

    #region availability response
    /// <summary>
    /// One rate line inside a hab element. XmlRoot only takes effect when Reg is itself the
    /// document root; nested under Hab, the element name comes from the XmlElement on Hab.Reg,
    /// which is also reg.
    /// </summary>
    [XmlRoot(ElementName = "reg")]
    public class Reg
    {
        /// <summary>
        /// Tag names are matched character for character, so RoomNane must stay spelled exactly
        /// like this for the value to bind.
        /// </summary>
        [XmlElement(ElementName = "RoomNane")]
        public string RoomNane { get; set; }
        [XmlElement(ElementName = "AdultChldCode")]
        public  string AdultChldCode { get; set; }
        /// <summary>
        /// Each repeated lin child becomes one string in document order, with no wrapper element:
        /// two lin siblings inside reg give a two-item list.
        /// </summary>
        [XmlElement(ElementName = "lin")]
        public List<string> Lin { get; set; }
        /// <summary>
        /// These are attributes on reg rather than child elements. All of them are kept as strings,
        /// so prr or pvp must be converted by the caller.
        /// </summary>
        [XmlAttribute(AttributeName = "cod")]
        public  string Cod { get; set; }
        [XmlAttribute(AttributeName = "prr")]
        public  string Prr { get; set; }
        [XmlAttribute(AttributeName = "pvp")]
        public  string Pvp { get; set; }
        [XmlAttribute(AttributeName = "div")]
        public  string Div { get; set; }
        [XmlAttribute(AttributeName = "esr")]
        public  string Esr { get; set; }
        [XmlAttribute(AttributeName = "nr")]
        public  string Nr { get; set; }
    }

    /// <summary>
    /// Groups reg rate lines under a hab element identified by its cod and desc attributes;
    /// repeated reg siblings collect into Reg in document order.
    /// </summary>
    [XmlRoot(ElementName = "hab")]
    public class Hab
    {
        [XmlElement(ElementName = "reg")]
        public List<Reg> Reg { get; set; }
        [XmlAttribute(AttributeName = "cod")]
        public  string Cod { get; set; }
        [XmlAttribute(AttributeName = "desc")]
        public  string Desc { get; set; }
    }

    [XmlRoot(ElementName = "pax")]
    public class Pax
    {
        /// <summary>
        /// Every hab element directly inside pax is collected into this flat list; no wrapper
        /// element sits between them.
        /// </summary>
        [XmlElement(ElementName = "hab")]
        public List<Hab> Hab { get; set; }
        [XmlAttribute(AttributeName = "cod")]
        public  string Cod { get; set; }
    }

    /// <summary>
    /// Holds only the repeated pax elements and is reached through Hot.Res, so a hotel's room
    /// pricing is read as Hot.Res.Pax, then Hab, then Reg.
    /// </summary>
    [XmlRoot(ElementName = "res")]
    public class Res
    {
        [XmlElement(ElementName = "pax")]
        public List<Pax> Pax { get; set; }
    }

    /// <summary>
    /// One hotel in an availability result. Unlike Reg, its fields are child elements rather than
    /// attributes. Its lon and lat stay strings, while the details-side Hotel declares longitud and
    /// latitud as double.
    /// </summary>
    [XmlRoot(ElementName = "hot")]
    public class Hot
    {
        [XmlElement(ElementName = "cod")]
        public  string Cod { get; set; }
        [XmlElement(ElementName = "afi")]
        public  string Afi { get; set; }
        [XmlElement(ElementName = "nom")]
        public  string Nom { get; set; }
        [XmlElement(ElementName = "pro")]
        public  string Pro { get; set; }
        [XmlElement(ElementName = "prn")]
        public  string Prn { get; set; }
        [XmlElement(ElementName = "pob")]
        public  string Pob { get; set; }
        [XmlElement(ElementName = "cat")]
        public  string Cat { get; set; }
        [XmlElement(ElementName = "fen")]
        public  string Fen { get; set; }
        [XmlElement(ElementName = "fsa")]
        public  string Fsa { get; set; }
        [XmlElement(ElementName = "pdr")]
        public  string Pdr { get; set; }
        [XmlElement(ElementName = "cal")]
        public  string Cal { get; set; }
        [XmlElement(ElementName = "mar")]
        public  string Mar { get; set; }
        [XmlElement(ElementName = "res")]
        public Res Res { get; set; }
        [XmlElement(ElementName = "pns")]
        public  string Pns { get; set; }
        [XmlElement(ElementName = "end")]
        public  string End { get; set; }
        [XmlElement(ElementName = "enh")]
        public  string Enh { get; set; }
        [XmlElement(ElementName = "cat2")]
        public  string Cat2 { get; set; }
        [XmlElement(ElementName = "tipo_establecimiento")]
        public  string Tipo_establecimiento { get; set; }
        [XmlElement(ElementName = "int")]
        public  string Int { get; set; }
        [XmlElement(ElementName = "cpo")]
        public  string Cpo { get; set; }
        [XmlElement(ElementName = "dir")]
        public  string Dir { get; set; }
        [XmlElement(ElementName = "desc")]
        public  string Desc { get; set; }
        [XmlElement(ElementName = "como_llegar")]
        public  string Como_llegar { get; set; }
        [XmlElement(ElementName = "foto")]
        public  string Foto { get; set; }
        [XmlElement(ElementName = "thumbnail")]
        public  string Thumbnail { get; set; }
        [XmlElement(ElementName = "lon")]
        public  string Lon { get; set; }
        [XmlElement(ElementName = "lat")]
        public  string Lat { get; set; }
    }

    [XmlRoot(ElementName = "hotls")]
    public class Hotls
    {
        [XmlElement(ElementName = "hot")]
        public List<Hot> Hot { get; set; }
        /// <summary>
        /// num is kept as a string and is not checked against the number of hot elements actually
        /// read into Hot.
        /// </summary>
        [XmlAttribute(AttributeName = "num")]
        public  string Num { get; set; }
    }

    /// <summary>
    /// Filled for availability answers, with id read as a sibling of hotls.
    /// </summary>
    [XmlRoot(ElementName = "param")]
    public class Param
    {
        [XmlElement(ElementName = "hotls")]
        public Hotls Hotls { get; set; }
        [XmlElement(ElementName = "id")]
        public  string Id { get; set; }
    }

    /// <summary>
    /// Shared by both response kinds. An availability answer fills Param and a details answer fills
    /// Parametros; the unused member stays null, so callers must test which one is present before
    /// reading it.
    /// </summary>
    [XmlRoot(ElementName = "respuesta")]
    public class Respuesta
    {
        [XmlElement(ElementName = "tipo")]
        public  string Tipo { get; set; }
        [XmlElement(ElementName = "nombre")]
        public  string Nombre { get; set; }
        [XmlElement(ElementName = "agencia")]
        public  string Agencia { get; set; }
        [XmlElement(ElementName = "param")]
        public Param Param { get; set; }
        [XmlElement(ElementName = "parametros")]
        public Parametros Parametros { get; set; }
    }

    /// <summary>
    /// A class with the same name exists in HotelSources.LantenixParse and expects a different
    /// document. Code importing both namespaces must qualify which one it means.
    /// </summary>
    [XmlRoot(ElementName = "HotelResults")]
    public class HotelResults
    {
        /// <summary>
        /// Several respuesta siblings directly under HotelResults are all collected into this list,
        /// in document order.
        /// </summary>
        [XmlElement(ElementName = "respuesta")]
        public List<Respuesta> Respuesta { get; set; }
    }
    #endregion

    #region lantenix DetailsByHotelCode response
    /// <summary>
    /// One cancellation rule. It mixes child elements, a fecha attribute and character content;
    /// XmlText gathers that loose text into Text.
    /// </summary>
    [XmlRoot(ElementName = "politicaCanc")]
    public class PoliticaCanc
    {
        /// <summary>
        /// Declared int. A missing dias_antelacion leaves 0, while an empty or non-numeric one
        /// makes Deserialize throw InvalidOperationException, so the whole document fails to load.
        /// </summary>
        [XmlElement(ElementName = "dias_antelacion")]
        public int DiasAntelacion { get; set; }
        /// <summary>
        /// Kept as a string, so an empty element reads as an empty string instead of failing the
        /// way DiasAntelacion would.
        /// </summary>
        [XmlElement(ElementName = "horas_antelacion")]
        public  string HorasAntelacion { get; set; }
        [XmlElement(ElementName = "noches_gasto")]
        public  string NochesGasto { get; set; }
 
        [XmlElement(ElementName = "estCom_gasto")]
        public  string EstComGasto { get; set; }
        [XmlElement(ElementName = "concepto")]
        public  string Concepto { get; set; }
        [XmlElement(ElementName = "entra_en_gastos")]
        public  string EntraEnGastos { get; set; }
        /// <summary>
        /// fecha is an attribute of politicaCanc, not a child element, and is kept as an unparsed
        /// string.
        /// </summary>
        [XmlAttribute(AttributeName = "fecha")]
        public  string Fecha { get; set; }
        [XmlText]
        public  string Text { get; set; }
    }

    /// <summary>
    /// Content of parametros for a details answer: cancellation rules, status and locator fields,
    /// totals and the hotel description. XmlSerializer does not require any of them, so an absent
    /// element simply leaves its member null.
    /// </summary>
    [XmlRoot(ElementName = "parametros")]
    public class Parametros
    {
        /// <summary>
        /// Repeated politicaCanc siblings become list items in the order they appear.
        /// </summary>
        [XmlElement(ElementName = "politicaCanc")]
        public List<PoliticaCanc> PoliticaCanc { get; set; }
        [XmlElement(ElementName = "id")]
        public  string Id { get; set; }
        [XmlElement(ElementName = "estado")]
        public  string Estado { get; set; }
        [XmlElement(ElementName = "localizador")]
        public  string Localizador { get; set; }
        [XmlElement(ElementName = "localizador_corto")]
        public  string LocalizadorCorto { get; set; }
        [XmlElement(ElementName = "observaciones")]
        public  string Observaciones { get; set; }
       
        [XmlElement(ElementName = "hotel")]
        public Hotel Hotel { get; set; }
        [XmlElement(ElementName = "n_localizador")]
        public  string NLocalizador { get; set; }
        [XmlElement(ElementName = "importe_total_reserva")]
        public  string ImporteTotalReserva { get; set; }
        [XmlElement(ElementName = "divisa_total")]
        public  string DivisaTotal { get; set; }
        [XmlElement(ElementName = "n_mensaje")]
        public  string NMensaje { get; set; }
        [XmlElement(ElementName = "n_expediente")]
        public  string NExpediente { get; set; }
        /// <summary>
        /// Typed as object, so with no xsi:type on datos XmlSerializer returns its raw content as
        /// an XmlNode array rather than a typed value.
        /// </summary>
        [XmlElement(ElementName = "datos")]
        public  object Datos { get; set; }
    }

    /// <summary>
    /// Each foto child inside the fotos wrapper becomes one string in the list.
    /// </summary>
    [XmlRoot(ElementName = "fotos")]
    public class Fotos
    {
        [XmlElement(ElementName = "foto")]
        public List<string> Foto { get; set; }
    }

    [XmlRoot(ElementName = "servicio")]
    public class Servicio
    {
        /// <summary>
        /// Declared int, so the same rule as DiasAntelacion applies: missing gives 0, but empty or
        /// non-numeric text fails the whole parse.
        /// </summary>
        [XmlElement(ElementName = "codigo_servicio")]
        public int CodigoServicio { get; set; }
        [XmlElement(ElementName = "desc_serv")]
        public  string DescServ { get; set; }
    }

    [XmlRoot(ElementName = "servicios")]
    public class Servicios
    {
        [XmlElement(ElementName = "servicio")]
        public List<Servicio> Servicio { get; set; }
    }

    [XmlRoot(ElementName = "servicio_habitacion")]
    public class ServicioHabitacion
    {
        /// <summary>
        /// Declared int, with the same missing-gives-0, empty-fails behaviour as CodigoServicio.
        /// </summary>
        [XmlElement(ElementName = "codigo_servicio_hab")]
        public int CodigoServicioHab { get; set; }
        [XmlElement(ElementName = "descripciones")]
        public  string Descripciones { get; set; }
    }

    [XmlRoot(ElementName = "servicios_habitacion")]
    public class ServiciosHabitacion
    {
        [XmlElement(ElementName = "servicio_habitacion")]
        public List<ServicioHabitacion> ServicioHabitacion { get; set; }
    }

    /// <summary>
    /// Hotel description inside parametros. Besides plain strings it nests Fotos, Servicios and
    /// ServiciosHabitacion, keeps distancias and salones as untyped content, and parses the
    /// coordinates as double.
    /// </summary>
    [XmlRoot(ElementName="hotel")]
    public class Hotel
    {
        [XmlElement(ElementName = "pais")]
        public  string Pais { get; set; }
        [XmlElement(ElementName = "codigo_hotel")]
        public  string CodigoHotel { get; set; }
        [XmlElement(ElementName = "codigo")]
        public  string Codigo { get; set; }
        [XmlElement(ElementName = "hot_afiliacion")]
        public  string HotAfiliacion { get; set; }
        [XmlElement(ElementName = "nombre_h")]
        public  string NombreH { get; set; }
        [XmlElement(ElementName = "direccion")]
        public  string Direccion { get; set; }

        [XmlElement(ElementName = "codprovincia")]
        public  string Codprovincia { get; set; }
        [XmlElement(ElementName = "provincia")]
        public  string Provincia { get; set; }
        [XmlElement(ElementName = "codpoblacion")]
        public  string Codpoblacion { get; set; }
        [XmlElement(ElementName = "poblacion")]
        public  string Poblacion { get; set; }
        [XmlElement(ElementName = "cp")]
        public  string Cp { get; set; }
        [XmlElement(ElementName = "coddup")]
        public  string Coddup { get; set; }
        [XmlElement(ElementName = "mail")]
        public  string Mail { get; set; }
        [XmlElement(ElementName = "web")]
        public  string Web { get; set; }
        [XmlElement(ElementName = "telefono")]
        public  string Telefono { get; set; }
        [XmlElement(ElementName = "fotos")]
        public Fotos Fotos { get; set; }
        [XmlElement(ElementName = "plano")]
        public  string Plano { get; set; }
        [XmlElement(ElementName = "desc_hotel")]
        public  string DescHotel { get; set; }
        [XmlElement(ElementName = "num_habitaciones")]
        public  string NumHabitaciones { get; set; }
        [XmlElement(ElementName = "como_llegar")]
        public  string ComoLlegar { get; set; }
        [XmlElement(ElementName = "tipo_establecimiento")]
        public  string TipoEstablecimiento { get; set; }
        [XmlElement(ElementName = "categoria")]
        public  string Categoria { get; set; }
        [XmlElement(ElementName = "categoria2")]
        public  string Categoria2 { get; set; }
        [XmlElement(ElementName = "logo_h")]
        public  string LogoH { get; set; }
        [XmlElement(ElementName = "checkin")]
        public  string Checkin { get; set; }
        [XmlElement(ElementName = "checkout")]
        public  string Checkout { get; set; }
        [XmlElement(ElementName = "edadnindes")]
        public  string Edadnindes { get; set; }
        [XmlElement(ElementName = "edadninhas")]
        public  string Edadninhas { get; set; }
        [XmlElement(ElementName = "currency")]
        public  string Currency { get; set; }
        [XmlElement(ElementName = "marca")]
        public  string Marca { get; set; }
        [XmlElement(ElementName = "servicios")]
        public Servicios Servicios { get; set; }
        [XmlElement(ElementName = "servicios_habitacion")]
        public ServiciosHabitacion ServiciosHabitacion { get; set; }
        /// <summary>
        /// Untyped like Parametros.Datos; the content comes back as raw XML nodes for the caller to
        /// walk.
        /// </summary>
        [XmlElement(ElementName = "distancias")]
        public  object Distancias { get; set; }
        [XmlElement(ElementName = "salones")]
        public  object Salones { get; set; }
        /// <summary>
        /// Parsed with XmlConvert rules, which ignore machine culture: 41.38 reads as 41.38
        /// everywhere, but 41,38 or an empty element makes deserialization throw. A missing element
        /// gives 0.
        /// </summary>
        [XmlElement(ElementName = "longitud")]
        public  double Longitud { get; set; }
        [XmlElement(ElementName = "latitud")]
        public  double Latitud { get; set; }
        [XmlElement(ElementName = "city_tax")]
        public  string CityTax { get; set; }
        [XmlElement(ElementName = "puntuacion")]
        public  string Puntuacion { get; set; }
    }
    #endregion

    #endregion

    #endregion

}
