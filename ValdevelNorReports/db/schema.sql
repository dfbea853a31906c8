-- The measured values that NorReports reads through ODBC for a database report.
CREATE TABLE IF NOT EXISTS measurement_values (
    instrument_name  varchar(200)     NOT NULL,
    measurement_name varchar(200)     NOT NULL,
    measured_at      timestamp        NOT NULL,
    parameter        varchar(200)     NOT NULL,
    value            double precision NOT NULL
);
