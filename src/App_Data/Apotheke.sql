-- The table of the database Apotheke that Reservation.aspx and Service1.svc write to.
CREATE TABLE LORBERENRezervaceERP (
    DatumVlozeni datetime,
    ERP nvarchar(50),
    Jmeno nvarchar(100),
    Prijmeni nvarchar(100),
    Email nvarchar(100),
    Telefon nvarchar(50),
    Poznamka nvarchar(4000),
    JeOdeslanaSMS bit
);
