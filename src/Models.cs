/*
 * Defines the stored data. A single PostalDatabase root holds the settings, license data, office
 * name strings, branch offices, categories, items, purchases, supplies, asset history sheets and a
 * list of key strings. Records refer to one another by string ids, such as an item's CategoryId or
 * a purchase's or sheet's ItemId. Purchases, supplies and sheets also keep a copy of the item's
 * name from when they were made. Dates are held as text, which the dialogs write as yyyy-MM-dd,
 * and each class that holds lists creates them empty in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TALDARIO.PostalInventory.Native
{
    // The whole store as kept in postal_store.json. JavaScriptSerializer writes and reads these
    // public properties, so every list is created here and a file that lacks one still loads.
    public class PostalDatabase
    {
        public OfficeSettings Settings { get; set; }
        public LicenseInfo License { get; set; }
        /// <summary>
        /// Plain names, separate from AttachedOffices; this is the list the supply dialog offers
        /// and stores as TargetOffice.
        /// </summary>
        public List<string> Offices { get; set; }
        public List<AttachedOffice> AttachedOffices { get; set; }
        public List<Category> Categories { get; set; }
        public List<ItemMaster> Items { get; set; }
        public List<PurchaseOrder> Purchases { get; set; }
        public List<SupplyDispatch> Supplies { get; set; }
        public List<ProductHistorySheet> HistorySheets { get; set; }
        public List<string> RedeemedKeys { get; set; }

        public PostalDatabase()
        {
            Settings = new OfficeSettings();
            License = new LicenseInfo();
            Offices = new List<string>();
            AttachedOffices = new List<AttachedOffice>();
            Categories = new List<Category>();
            Items = new List<ItemMaster>();
            Purchases = new List<PurchaseOrder>();
            Supplies = new List<SupplyDispatch>();
            HistorySheets = new List<ProductHistorySheet>();
            RedeemedKeys = new List<string>();
        }
    }

    public class OfficeSettings
    {
        public string OfficeName { get; set; }
        public string DivisionName { get; set; }
        public string Circle { get; set; }
        public string Pincode { get; set; }
        public string UserName { get; set; }
        public string Designation { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        public string Address { get; set; }
        public string ServerUrl { get; set; }
        public string SignatoryName { get; set; }
        public string SignatoryDesignation { get; set; }

        // Fills each blank text that the prints and the sync read. ServerUrl is left blank on
        // purpose: the sync falls back to the portal's own address when it is.
        public void EnsureDefaults()
        {
            OfficeName = OrDefault(OfficeName, "Divisional Office");
            DivisionName = OrDefault(DivisionName, "Postal Division");
            Circle = OrDefault(Circle, "Postal Circle");
            Pincode = OrDefault(Pincode, "000000");
            UserName = OrDefault(UserName, "Store In-Charge");
            Designation = OrDefault(Designation, "Store In-Charge");
            MobileNumber = OrDefault(MobileNumber, "Not set");
            Email = OrDefault(Email, "Not set");
            // Runs after OfficeName has been defaulted, so a blank address takes the final office
            // name. The signatory lines below likewise take the user name and designation set
            // above.
            Address = OrDefault(Address, OfficeName);
            SignatoryName = OrDefault(SignatoryName, UserName);
            SignatoryDesignation = OrDefault(SignatoryDesignation, Designation);
        }

        private static string OrDefault(string value, string fallback)
        {
            // Whitespace-only counts as blank: "  " becomes the fallback, while " x " is kept as
            // it is, untrimmed.
            return String.IsNullOrWhiteSpace(value) ? fallback : value;
        }
    }

    public class LicenseInfo
    {
        public string DeviceId { get; set; }
        public string Status { get; set; }
        public string Plan { get; set; }
        public string LicenseKey { get; set; }
        public string TrialStartedAt { get; set; }
        public string ExpiresAt { get; set; }
        public string ActivatedAt { get; set; }

        // A new installation is a 48-hour trial that starts now. The UTC time is written without
        // a zone, so DateTime.TryParse reads it back unconverted and IsWriteAllowed compares it
        // with DateTime.UtcNow in any time zone.
        public LicenseInfo()
        {
            Status = "trial";
            Plan = "48-Hour Free Trial";
            TrialStartedAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public class AttachedOffice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Pincode { get; set; }
        public string OfficerInCharge { get; set; }
        public string Designation { get; set; }
        public string ContactPhone { get; set; }
        public string ContactEmail { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Defaults to false in a new object; the office dialog ticks its box for a new office.
        /// </summary>
        public bool Active { get; set; }
    }

    public class Category
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }

    public class ItemMaster
    {
        public string Id { get; set; }
        public string CategoryId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The item dialog offers Serialized or Consumable. The purchase and supply dialogs compare
        /// this with "Serialized" exactly, so any other value is handled as a consumable.
        /// </summary>
        public string Type { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public int ReorderLevel { get; set; }
        /// <summary>
        /// The dialogs raise it by each purchase's quantity and lower it by each supply's; the item
        /// dialog does not edit it.
        /// </summary>
        public int Stock { get; set; }
        public string CreatedAt { get; set; }
    }

    public class PurchaseOrder
    {
        public string Id { get; set; }
        public string PurchaseDate { get; set; }
        public string GemOrderNo { get; set; }
        public string Supplier { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// Set at purchase as Quantity times UnitCost.
        /// </summary>
        public decimal InvoiceAmount { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public int Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public int WarrantyMonths { get; set; }
        /// <summary>
        /// Empty for a consumable; for a serialized item, one entry per unit, Quantity long.
        /// </summary>
        public List<string> SerialNumbers { get; set; }

        public PurchaseOrder()
        {
            SerialNumbers = new List<string>();
        }
    }

    public class SupplyDispatch
    {
        public string Id { get; set; }
        public string DispatchDate { get; set; }
        public string LetterNumber { get; set; }
        public string TargetOffice { get; set; }
        public string Remarks { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public int Quantity { get; set; }
        public string CreatedAt { get; set; }
        /// <summary>
        /// Serials of the sheets ticked at issue; empty for a consumable.
        /// </summary>
        public List<string> SerialNumbers { get; set; }

        public SupplyDispatch()
        {
            SerialNumbers = new List<string>();
        }
    }

    public class ProductHistorySheet
    {
        public string Id { get; set; }
        public string SerialNumber { get; set; }
        public string ItemId { get; set; }
        public string ItemName { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string PurchaseDate { get; set; }
        public string GemOrderNo { get; set; }
        public int WarrantyMonths { get; set; }
        /// <summary>
        /// The dialogs set IN_STOCK at purchase and ACTIVE_AT_OFFICE at supply, and only IN_STOCK
        /// sheets are offered for supply.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Null while the sheet is in store; set to the dispatch date when it is supplied.
        /// </summary>
        public string SupplyDate { get; set; }
        public string SuppliedOffice { get; set; }
        /// <summary>
        /// Entries are appended in order: the purchase first, then each supply.
        /// </summary>
        public List<TimelineEntry> Timeline { get; set; }

        public ProductHistorySheet()
        {
            Timeline = new List<TimelineEntry>();
        }
    }

    public class TimelineEntry
    {
        public string Date { get; set; }
        public string Event { get; set; }
    }
}
