/*
 * Summary of a flight booking: identifiers, customer email, flights with their segments,
 * passengers, payment references, and the price parts in CurrencyCode.
 */
using System;
using System.Collections.Generic;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class CBDetails
    {
        public string Language { get; set; }
        /// <summary>
        /// Unlike FlightSegment dates, BookingTime has no custom converter, so Json.NET's default
        /// date handling applies to it.
        /// </summary>
        public DateTime BookingTime { get; set; }
        public string BookingType { get; set; }
        public string HGNumber { get; set; }
        public string PNRNo { get; set; }
        public string CustomerEmailAddress { get; set; }
        public string CBCouponCode { get; set; }
        public string TotalTripDurationInText { get; set; }
        public List<FlightDetails> Flights { get; set; }
        public List<Passenger> Pax { get; set; }
        public decimal AdditionalServicesAmount { get; set; }
        public decimal ServiceCharge { get; set; }
        /// <summary>
        /// Nothing here enforces how TotalAmount relates to FareAmount, TotalTaxes, ServiceCharge,
        /// AdditionalServicesAmount and PromoDiscount; callers must keep them consistent.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public decimal FareAmount { get; set; }
        public string PromoCode { get; set; }
        public decimal PromoDiscount { get; set; }
        public string CurrencyCode { get; set; }
        public decimal TotalTaxes { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentTrackID { get; set; }
        public string PaymentRef { get; set; }
    }
}
