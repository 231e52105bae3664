-- BRADADEX customer viewer: schema and seed data (PostgreSQL).
-- Create the database first (see README), then: psql -h 127.0.0.1 -U bradadex -d bradadex -f BRADADEX.sql
-- Customers keeps the column order of CustomerDTO, so a positional INSERT of 11 values fills them;
-- the id comes last and PostgreSQL fills it.
DROP TABLE IF EXISTS Customers;
DROP TABLE IF EXISTS Region;

CREATE TABLE Customers (
    Mnemonic     varchar(5)  NOT NULL,
    CompanyName  varchar(40) NOT NULL,
    ContactName  varchar(30),
    ContactTitle varchar(30),
    Address      varchar(60),
    City         varchar(15),
    Region       varchar(15),
    PostalCode   varchar(10),
    Country      varchar(15),
    Phone        varchar(24),
    Fax          varchar(24),
    CustomerId   serial PRIMARY KEY
);

CREATE TABLE Region (
    RegionId          serial PRIMARY KEY,
    RegionDescription varchar(50) NOT NULL,
    RegionMnemonic    varchar(10)
);

INSERT INTO Customers VALUES('ALFKI','Alfreds Futterkiste','Maria Anders','Sales Representative','Obere Str. 57','Berlin',NULL,'12209','Germany','030-0074321','030-0076545');
INSERT INTO Customers VALUES('ANATR','Ana Trujillo Emparedados y helados','Ana Trujillo','Owner','Avda. de la Constitucion 2222','Mexico D.F.',NULL,'05021','Mexico','(5) 555-4729','(5) 555-3745');
INSERT INTO Customers VALUES('AROUT','Around the Horn','Thomas Hardy','Sales Representative','120 Hanover Sq.','London',NULL,'WA1 1DP','UK','(171) 555-7788','(171) 555-6750');
INSERT INTO Customers VALUES('BOTTM','Bottom-Dollar Markets','Elizabeth Lincoln','Accounting Manager','23 Tsawassen Blvd.','Tsawassen','BC','T2F 8M4','Canada','(604) 555-4729','(604) 555-3745');
INSERT INTO Customers VALUES('GREAL','Great Lakes Food Market','Howard Snyder','Marketing Manager','2732 Baker Blvd.','Eugene','OR','97403','USA','(503) 555-7555',NULL);

INSERT INTO Region (RegionDescription, RegionMnemonic) VALUES('Eastern','EAST');
INSERT INTO Region (RegionDescription, RegionMnemonic) VALUES('Western','WEST');
INSERT INTO Region (RegionDescription, RegionMnemonic) VALUES('Northern','NORTH');
INSERT INTO Region (RegionDescription, RegionMnemonic) VALUES('Southern','SOUTH');
