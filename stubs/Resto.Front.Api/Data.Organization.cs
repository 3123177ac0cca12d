// Stand-in for the host's organization data types (restaurant, terminal, sections and tables).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Organization.Sections;

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryByClient
    }

    public interface IPointOfSale
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IRestaurant
    {
        string CompanyName { get; }
        Guid DepartmentId { get; }
        string CrmId { get; }
        bool IsRoundingDownOrderSum { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminalSettings
    {
        bool IsMainTerminal { get; }
        bool AskCashierForMultiCashRegisterPayment { get; }
        string DeliverySettings { get; }
        bool SectionsOrderComment { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
        bool ServicePrintOnOrderExit { get; }
        ITable DefaultTable { get; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
        IEnumerable<ITable> Tables { get; }
        ITerminalsGroup TerminalsGroup { get; }
    }

    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
        string Name { get; }
        bool IsActive { get; }
        int SeatingCapacity { get; }
        IRestaurantSection RestaurantSection { get; }
    }
}
