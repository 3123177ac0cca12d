// Stand-in for the host's edit session and its stubs (entities that exist once the session is submitted).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        bool HasChanges { get; }
        INewOrderStub CreateOrder(IEnumerable<ITable> tables = null, IUser waiter = null);
        IDeliveryOrderStub CreateDeliveryOrder(Guid? id, DateTime created, string phone, AddressDto address, DateTime expectedDeliverTime, IOrderType orderType, IClientStub client, IUser user);
        IClientStub CreateClient(Guid id, string name, IEnumerable<PhoneDto> phones, object email, DateTime created);
        INewOrderGuestItemStub AddOrderGuest(string name, IOrderStub order);
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, INewOrderGuestItemStub guest);
        void AddOrderModifierItem(decimal amount, IProduct product, IProductGroup productGroup, IOrderStub order, INewOrderProductItemStub productItem);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrderStub order);
        void AddDiscount(IDiscountType discountType, IOrderStub order);
        void ChangeSelectiveDiscount(IOrderStub order, IDiscountType discountType, IEnumerable<IOrderProductItemStub> items, object a, object b);
        void ChangeOrderOriginName(string originName, IOrderStub order);
        void ChangeOrderComment(string comment, IOrderStub order);
        void ChangeOrderTables(IOrderStub order, IEnumerable<ITable> tables);
        void ChangeOrderWaiter(IOrderStub order, IUser waiter);
        void ChangeDeliveryComment(string comment, IDeliveryOrderStub order);
        void SetOrderType(IOrderType orderType, IOrderStub order);
        void MoveOrderItemToAnotherOrder(IOrderRootItem item, IOrder source, INewOrderGuestItemStub guest, IOrderStub target);
        INewOrderCookingItemStub SplitOrderCookingItem(decimal amount, IOrder order, IOrderCookingItem item);
    }

    public interface ISubmittedEntities
    {
        IOrder Get(INewOrderStub stub);
        IDeliveryOrder Get(IDeliveryOrderStub stub);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IOrderStub
    {
    }

    public interface INewOrderStub : IOrderStub
    {
    }

    public interface IDeliveryOrderStub : IOrderStub
    {
    }

    public interface INewOrderGuestItemStub
    {
    }

    public interface INewOrderProductItemStub
    {
    }

    public interface INewOrderCookingItemStub
    {
    }

    public interface IOrderProductItemStub
    {
    }

    public interface IClientStub
    {
    }
}
