/*
 * Keeps a SQLite table of bill rows in step with front-end orders through Entity Framework Core.
 * SaveOrUpdate opens a short-lived context on the given database file and looks up the row keyed
 * by the order id. It then either copies the order's fields onto an existing row or inserts a new
 * one, and saves. NeedUpdate decides whether an existing row differs from the order, so an
 * unchanged order causes no write.
 */
using System;
using System.Data.SQLite;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.qualaTec.db.domain;
using Resto.Front.Api.qualaTec.mono.exceptions;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.db
{
    public class BillContext : DbContext
    {
        public DbSet<Bill> Bills { get; set; }

        private string DbPath { get; }

        /// <summary>
        /// The path is kept as given and read only when the context configures itself, so each
        /// instance works on the file passed here.
        /// </summary>
        public BillContext(string dbPath) => DbPath = dbPath;

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite($"Data Source={DbPath};");

        public static Bill SaveOrUpdate(IOrder order, string dbPath)
        {
            // A fresh context is created per call and disposed at the end, so tracked entities
            // never outlive one save.
            using (BillContext db = new BillContext(dbPath))
            {
                // Find looks up the primary key, the guid column, by the order id's string form;
                // null means the order has no row yet.
                Bill bill = db.Bills.Find(order.Id.ToString());
                if (bill != null)
                {
                    DalrarelLogger.Info($"Found bill by Id {order.Id}");
                    if (!NeedUpdate(bill, order))
                    {
                        // Returns the stored row as it is and skips SaveChanges, so nothing is
                        // written.
                        return bill;
                    }
                    // These edits go to the tracked entity, so SaveChanges below writes them back
                    // as an update.
                    bill.Updated = DateTime.Now;
                    bill.Number = order.Number;
                    bill.Sum = order.FullSum;
                    bill.State = StringUtils.toString(order.Status);
                    bill.Waiter = order.Waiter?.Name;
                    bill.Delivery = OrderUtils.IsDeliveryOrder(order);
                }
                else
                {
                    DalrarelLogger.Info($"Not found bill by Id {order.Id}, add new");
                    bill = new Bill
                    {
                        Guid = order.Id.ToString(),
                        Created = DateTime.Now,
                        Updated = DateTime.Now,
                        State = order.Status.ToString(),
                        Number = order.Number,
                        Sum = order.FullSum,
                        Waiter = order.Waiter?.Name,
                        Delivery = OrderUtils.IsDeliveryOrder(order)
                    };
                    db.Bills.Add(bill);
                }
                db.SaveChanges();
                return bill;
            }
        }

        public void TestSave()
        {
            // Writes the current local time to millisecond precision as a bound parameter, not as
            // text spliced into the SQL.
            Database.ExecuteSqlRaw("Insert into tinsert Values(@tvalue)", new SqliteParameter("tvalue", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
            DalrarelLogger.Info("Test insert from entity framework success");
        }

        private static Boolean NeedUpdate(Bill bill, IOrder order)
        {
            // True if any mapped field differs; a missing waiter on the order compares as null, so
            // a row that still holds a waiter name needs an update.
            Boolean needUpdate = bill.Guid != order.Id.ToString()
                               || bill.Number != order.Number
                               || bill.Sum != order.FullSum
                               || bill.State != order.Status.ToString()
                               || bill.Waiter != order.Waiter?.Name
                               || bill.Delivery != OrderUtils.IsDeliveryOrder(order);
            DalrarelLogger.Info($"Bill {order.Id} need update in db is {needUpdate}");
            return needUpdate;
        }
    }
}
