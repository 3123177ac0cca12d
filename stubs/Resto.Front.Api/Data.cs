// Stand-in for the host's smaller data namespaces: taxes, cheques, addresses, search, print and common.
using System;
using System.Xml.Linq;

namespace Resto.Front.Api.Data.Taxes
{
    public interface ITaxCategory
    {
        Guid Id { get; }
        string Name { get; }
        decimal? VatPercent { get; }
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class BillCheque
    {
        public XElement AfterFooter { get; set; }
    }

    public class CashCheque
    {
        public XElement AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public class AddressDto
    {
        public Guid StreetId { get; set; }
        public Guid? RegionId { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Flat { get; set; }
    }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }

    public interface IStreet
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum StreetFields
    {
        Name
    }

    public enum SearchType
    {
        Equals
    }
}

namespace Resto.Front.Api.Data.Print
{
    public enum PrinterSelectionMode
    {
        Default
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}
