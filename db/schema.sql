-- The email log and the airline names of the service, in PostgreSQL. Loaded by start.sh; safe to
-- load again.
CREATE TABLE IF NOT EXISTS "BookingConfirmationEmails" (
    "Id" serial PRIMARY KEY,
    "CBNumber" text,
    "CustomerEmail" text,
    "EmailSentAt" timestamp NOT NULL DEFAULT localtimestamp,
    "EmailSendingStatus" text,
    "TicketPDFPath" text,
    "FlightDetailsJSON" text,
    "Notes" text,
    "UniqueID" text
);

CREATE TABLE IF NOT EXISTS "AirlineData" (
    "AirlineCode" text PRIMARY KEY,
    "AirlineName" text,
    "AirlineLogoPath" text,
    "AirlineLogoEncodedBase64" text
);
