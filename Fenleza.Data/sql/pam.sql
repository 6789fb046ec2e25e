-- PAM database: the tables and columns that Fenleza.Data reads or writes. In a SQL Server mode
-- the clients' tables (clients.sql) are in this database too.
CREATE TABLE IF NOT EXISTS Config (ClientID INTEGER, UserName TEXT, Domain TEXT, Value1 TEXT);
CREATE TABLE IF NOT EXISTS Consumables (ConID INTEGER PRIMARY KEY, Consumable TEXT, Type INTEGER, ChemType TEXT,
  ApplUnits INTEGER, DefaultRate DOUBLE, CurrentlyInUse INTEGER, GUID TEXT);
CREATE TABLE CropNames (CropID INTEGER PRIMARY KEY, CropName TEXT, HarvestUnit INTEGER, HarvestUnitPer INTEGER,
  PlantUnits INTEGER, PlantUnitsPer INTEGER, GUID TEXT);
CREATE TABLE CropVarieties (ClientID INTEGER, CropID INTEGER, VarietyID INTEGER PRIMARY KEY, Variety TEXT,
  IsCurrent INTEGER, GUID TEXT);
CREATE TABLE Formulae (PrimaryId INTEGER);
