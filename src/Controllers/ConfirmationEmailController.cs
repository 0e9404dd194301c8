/*
 * Generates the flight ticket PDF from a posted view model and renders a booking email view for
 * preview. FillPdfContent rewrites segment transit times to minutes, chooses the plain or AR PDF
 * view by language and the confirmation or issued folder by whether the first passenger has a
 * ticket number. It returns a Rotativa PartialViewAsPdf that, when executed, renders the view and
 * saves it to <folder>\<booking number>.pdf. GenerateConfirmationView builds a booking in code,
 * fills airline names and logos from the AirlineDatas table and renders UpdatedEmailBody.
 */
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.Utility;
using GALRANIA.Flight.EmailService.API.ViewModel;
using Rotativa.MVC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using GALRANIA.Flight.EmailService.API.EmailManager;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Data.Entity;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class ConfirmationEmailController : Controller
    {
        /// <summary>
        /// PreparePDFTicket in the booking controller posts the same view model to the
        /// ConfirmationEmail/FillPdfContent route; the file written here must match the folder and
        /// file name that controller attaches to the mail.
        /// </summary>
        public ActionResult FillPdfContent([System.Web.Http.FromBody] CBDetailsViewModel flightDetails)
        {
            try
            {
                bool success = false;
                int count = 0;
                PartialViewAsPdf pdfResult = new PartialViewAsPdf();

                // Transit time fix.
                try
                {
                    // TransitTime holds either text or a number. A string that parses as a
                    // TimeSpan is replaced with its whole minutes as an int, so "02:30" becomes
                    // 150 and "01:30:45" becomes 90, while non-strings and unparseable text stay
                    // as they are. The surrounding catch keeps any failure here from stopping PDF
                    // generation.
                    if (flightDetails?.CBFlightDetails?.Flights != null)
                    {
                        foreach (var flight in flightDetails?.CBFlightDetails?.Flights)
                        {
                            foreach (var segment in flight.FlightSegments)
                            {
                                if (!TimeSpan.TryParse(segment.TransitTime as string, out TimeSpan transitSpan)) continue;
                                int transitTime = (int)transitSpan.TotalMinutes;
                                segment.TransitTime = transitTime;
                            }
                        }
                    }
                }
                catch { }

                // SOLMEREXFlight is the default view; a Language of 'ar' in any letter case
                // selects the AR variant, and a missing language keeps the default.
                var pdfViewName = "SOLMEREXFlight";

                if (flightDetails?.CBFlightDetails?.Language?.ToLower() == "ar")
                {
                    pdfViewName = "SOLMEREXFlightAR";
                }

                // Unlike the transit-time step, this line dereferences flightDetails,
                // CBFlightDetails and Pax[0] directly, so a body without a booking or passengers
                // throws. The ticket-number test and folder names match the booking controller's,
                // which keeps the saved file and the mailed attachment at the same path.
                if (string.IsNullOrEmpty(flightDetails.CBFlightDetails.Pax[0].TicketNumber))
                {
                    // FileName and SaveOnServerPath are both the mapped local path, so the PDF is
                    // written to ConfirmationPDF\<number>.pdf when the result executes.
                    string pdfFilePath = MapPdfPath("ConfirmationPDF", flightDetails.CBFlightDetails.HGNumber);
                    while (success == false)
                    {
                        try
                        {
                            pdfResult = new PartialViewAsPdf(pdfViewName, flightDetails)
                            {
                                FileName = pdfFilePath,
                                SaveOnServerPath = pdfFilePath
                            };
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            count = count + 1;
                        }
                    }
                }
                else
                {
                    // Same as the branch above, but once a ticket number exists the file lands in
                    // IssuedConfirmationPDF.
                    string pdfFilePath = MapPdfPath("IssuedConfirmationPDF", flightDetails.CBFlightDetails.HGNumber);
                    while (success == false)
                    {
                        try
                        {
                            pdfResult = new PartialViewAsPdf(pdfViewName, flightDetails)
                            {
                                FileName = pdfFilePath,
                                SaveOnServerPath = pdfFilePath
                            };
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            count = count + 1;
                        }
                    }
                }

                // Returning the PartialViewAsPdf lets MVC execute it, and Rotativa renders the
                // view and writes the file at that point rather than at construction.
                return pdfResult;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Same mapping as the booking controller's MapPdfPath, resolved through this controller's
        /// Server.MapPath: it returns &lt;folder&gt;\&lt;number&gt;.pdf under the application root.
        /// A trailing separator stops a sibling folder from passing the prefix check, and any
        /// number that resolves outside the folder throws ArgumentException.
        /// </summary>
        private string MapPdfPath(string folder, string number)
        {
            string baseDir = System.IO.Path.GetFullPath(Server.MapPath("~/" + folder));
            if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, number + ".pdf"));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid booking number.");
            }
            return fullPath;
        }

        /// <summary>
        /// Renders UpdatedEmailBody from a booking built in code, so the view can be shown without
        /// a request body. Nothing here runs the passenger-type normalization or the transit-time
        /// conversion, so the view receives raw codes such as ADT and INF and no transit times.
        /// </summary>
        public ActionResult GenerateConfirmationView()
        {
            CBDetails flightData = new CBDetails
            {
                BookingType = "2",
                HGNumber = "CB221151322171409",
                PNRNo = "TJBBCG",
                CustomerEmailAddress = "john.doe@mail.example",
                Flights = new List<FlightDetails>
                {
               new FlightDetails
               {
                   // The first flight holds five identical segments and the second holds two, so
                   // any view looping over segments renders repeated rows from this data.
                   FlightID = "2778377",
                   FlightSegments=new List<FlightSegment>
                   {
                       new FlightSegment
                       {
                           SegmentID="3307777",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 10, 21, 00, 00),
                           DepartureTerminal="M",
                           DepartureCity="Kwuait",
                           DepartureAirport="Kuwait Intl(KWI)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 11, 04, 20, 00),
                           ArrivalTerminal="3",
                           ArrivalCity="Kochi",
                           ArrivalAirport="Kochi Intl Airport(COK)",
                           FlightClass="Y"
                       },
                        new FlightSegment
                       {
                           SegmentID="3307777",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 10, 21, 00, 00),
                           DepartureTerminal="M",
                           DepartureCity="Kwuait",
                           DepartureAirport="Kuwait Intl(KWI)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 11, 04, 20, 00),
                           ArrivalTerminal="3",
                           ArrivalCity="Kochi",
                           ArrivalAirport="Kochi Intl Airport(COK)",
                           FlightClass="Y"
                       },
                         new FlightSegment
                       {
                            SegmentID="3307777",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 10, 21, 00, 00),
                           DepartureTerminal="M",
                           DepartureCity="Kwuait",
                           DepartureAirport="Kuwait Intl(KWI)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 11, 04, 20, 00),
                           ArrivalTerminal="3",
                           ArrivalCity="Kochi",
                           ArrivalAirport="Kochi Intl Airport(COK)",
                           FlightClass="Y"
                       },
                          new FlightSegment
                       {
                              SegmentID="3307777",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 10, 21, 00, 00),
                           DepartureTerminal="M",
                           DepartureCity="Kwuait",
                           DepartureAirport="Kuwait Intl(KWI)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 11, 04, 20, 00),
                           ArrivalTerminal="3",
                           ArrivalCity="Kochi",
                           ArrivalAirport="Kochi Intl Airport(COK)",
                           FlightClass="Y"
                       },
                        new FlightSegment
                       {
                            SegmentID="3307777",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 10, 21, 00, 00),
                           DepartureTerminal="M",
                           DepartureCity="Kwuait",
                           DepartureAirport="Kuwait Intl(KWI)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 11, 04, 20, 00),
                           ArrivalTerminal="3",
                           ArrivalCity="Kochi",
                           ArrivalAirport="Kochi Intl Airport(COK)",
                           FlightClass="Y"
                       }
                   }
               },
               new FlightDetails
               {
                   FlightID = "",
                   FlightSegments=new List<FlightSegment>
                   {
                       new FlightSegment
                       {
                           SegmentID="3307778",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 25, 05, 25, 00),
                           DepartureCity="Kochi",
                           DepartureTerminal="3",
                           DepartureAirport="Kochi Intl Airport(COK)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 25, 8, 00, 00),
                           ArrivalTerminal="M",
                           ArrivalCity="Kuwait",
                           ArrivalAirport="Kuwait Intl(KWI)",
                           FlightClass="Y"
                       },

                        new FlightSegment
                       {
                           SegmentID="3307778",
                           AirlinePNR="OXAZQY",
                           DepartureDate= new DateTime(2018, 10, 25, 05, 25, 00),
                           DepartureCity="Kochi",
                           DepartureTerminal="3",
                           DepartureAirport="Kochi Intl Airport(COK)",
                           AirlineName="Kuwait Airways",
                           AirlineCode="KU",
                           ArrivalDate=new DateTime(2018, 10, 25, 8, 00, 00),
                           ArrivalTerminal="M",
                           ArrivalCity="Kuwait",
                           ArrivalAirport="Kuwait Intl(KWI)",
                           FlightClass="Y"
                       }
                   }
               }
                },
                Pax = new List<Passenger>
                {
               new Passenger
               {
                   // All four passengers have an empty TicketNumber, which FillPdfContent and the
                   // booking controller treat as not yet issued.
                   FirstName="John",
                   LastName="Doe",
                   Title="Mr",
                   PaxType="ADT",
                   TicketNumber=""
               },
               new Passenger
               {
                   FirstName="gtrtrtret",
                   LastName="Kumertar",
                   Title="Mr",
                   PaxType="INF",
                   TicketNumber=""
               },
               new Passenger
               {
                   FirstName="gtrtrtret",
                   LastName="Kumertar",
                   Title="Mr",
                   PaxType="INF",
                   TicketNumber=""
               },
               new Passenger
               {
                   FirstName="gtrtrtret",
                   LastName="Kumertar",
                   Title="Mr",
                   PaxType="INF",
                   TicketNumber=""
               }
                },
                CBCouponCode = "",
            };

            // Each segment's airline code is looked up case-insensitively in AirlineDatas, one
            // query per segment. A match replaces AirlineName and sets AirlineLogo to the stored
            // base64 text, and a miss blanks both, so the names written above are overwritten
            // either way.
            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                foreach (var flight in flightData.Flights)
                {
                    foreach (FlightSegment segment in flight.FlightSegments)
                    {
                        var airlineData = dc.AirlineDatas.FirstOrDefault(a => a.AirlineCode.ToLower() == segment.AirlineCode.ToLower());
                        if (airlineData != null)
                        {
                            segment.AirlineName = airlineData.AirlineName;
                            segment.AirlineLogo = airlineData.AirlineLogoEncodedBase64;
                        }
                        else
                        {
                            segment.AirlineName = "";
                            segment.AirlineLogo = "";
                        }
                    }
                }
            }

            // The view gets only CBFlightDetails; the payment fields and HotelURL on the view
            // model stay unset.
            var model = new CBDetailsViewModel();
            model.CBFlightDetails = flightData;
            return View("UpdatedEmailBody", model);
        }
    }
}
