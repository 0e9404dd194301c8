/*
 * Shape of a hotel booking confirmation bound from JSON: status, booking number, recipient, a stay
 * summary, travellers, and rooms with their cancellation rules. Several members are typed object,
 * so any JSON value is accepted without conversion. Property names mix lowercase and PascalCase;
 * Json.NET matches them case-insensitively on read but writes them as declared.
 */
using System;
using System.Collections.Generic;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class HotelConfirmationDetails
    {
        public string status { get; set; }
        /// <summary>
        /// mailStatus, confirmationPDF, salesInvoicePDF and hotelConfirmationNo hold whatever JSON
        /// arrived, so callers must check the runtime type before use.
        /// </summary>
        public object mailStatus { get; set; }
        public DateTime BookingTime { get; set; }
        public object confirmationPDF { get; set; }
        public object salesInvoicePDF { get; set; }
        public object hotelConfirmationNo { get; set; }
        public string bookingNum { get; set; }
        public string mail { get; set; }
        public string ProviderConfirmation { get; set; }
        public string PayableNote { get; set; }
        public Hotel hotel { get; set; }
        public List<Traveller> travellers { get; set; }
        public List<Room> rooms { get; set; }
    }

    public class Hotel
    {
        /// <summary>
        /// CheckIn, CheckOut and Duration are text: the PDF actions write them back formatted.
        /// </summary>
        public string CheckIn { get; set; }
        public string CheckOut { get; set; }
        public string Duration { get; set; }
        /// <summary>
        /// TotalSellPrice is a decimal, with its currency given separately in sellCurrency.
        /// </summary>
        public decimal TotalSellPrice { get; set; }
        public string sellCurrency { get; set; }
    }

    public class Traveller
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Room
    {
        public string RoomCode { get; set; }
        /// <summary>
        /// Nothing here checks that Paxs equals Adult plus Child.
        /// </summary>
        public int Paxs { get; set; }
        public int Adult { get; set; }
        public int Child { get; set; }
        public string RoomType { get; set; }
        public string RoomMeal { get; set; }
        public bool IsRefundable { get; set; }
        public string Image { get; set; }
        public string RateType { get; set; }
        public object BoardCode { get; set; }
        public List<Cancellation> cancellations { get; set; }
    }

    public class Cancellation
    {
        public string FromDate { get; set; }
        /// <summary>
        /// FromDate is text and ToDate is object, so the two bounds may arrive in different JSON
        /// forms.
        /// </summary>
        public object ToDate { get; set; }
        public double Price { get; set; }
        public string CanellationRuleText { get; set; }
    }
}
