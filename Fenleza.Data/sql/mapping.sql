-- Mapping database (Mapping.MDB): the tables and columns that Fenleza.Data reads or writes.
-- MetaData is not here: DBMan.Connect creates it.
CREATE TABLE IF NOT EXISTS Config (ClientID INTEGER, UserName TEXT, Domain TEXT, Value1 TEXT);
CREATE TABLE ID (KeyName TEXT PRIMARY KEY, ID INTEGER);
INSERT INTO ID (KeyName, ID) VALUES ('LayerID', 0), ('ObjectID', 0), ('LayerGroup', 0);
CREATE TABLE Maps (MapID INTEGER PRIMARY KEY, ClientID INTEGER);
CREATE TABLE LayerGroups (LayerGroupID INTEGER PRIMARY KEY, MapID INTEGER, CustomID INTEGER, Description TEXT,
  HasData INTEGER, Report INTEGER, ManualLoading INTEGER, LayersLocked INTEGER,
  North DOUBLE, West DOUBLE, South DOUBLE, East DOUBLE, ServerGUID TEXT, ClientID INTEGER);
CREATE TABLE Layers (LayerID INTEGER PRIMARY KEY, LayerGroupID INTEGER, MapID INTEGER, Description TEXT,
  Visible INTEGER, Editable INTEGER, Fixed INTEGER, HasData INTEGER, TrackChanges INTEGER, Report INTEGER,
  ManualLoading INTEGER, DataEntry INTEGER, North DOUBLE, West DOUBLE, South DOUBLE, East DOUBLE,
  MinViewSize INTEGER, MaxViewSize INTEGER, RestrictedObjectType INTEGER, Revision INTEGER, LastEdit TEXT,
  ServerGUID TEXT, ClientID INTEGER);
CREATE TABLE Objects (ObjectID INTEGER PRIMARY KEY, LayerID INTEGER, DataLinkID INTEGER, PointTableID INTEGER,
  ExtraID INTEGER, ObjectType INTEGER, North DOUBLE, West DOUBLE, South DOUBLE, East DOUBLE, Tag INTEGER,
  stLineStyle INTEGER, stLineWidth INTEGER, stLineColor INTEGER, stFillStyle INTEGER, stFillColor INTEGER,
  stFillChar TEXT, stFontID INTEGER, stFontColor INTEGER, stFontHeight INTEGER, stFontUnits INTEGER,
  stFontOrientation INTEGER, stFontEscapement INTEGER, stFontStyle INTEGER, ClientID INTEGER);
CREATE TABLE Points3d (PointID INTEGER, ObjectID INTEGER, X DOUBLE, Y DOUBLE, Z DOUBLE, ClientID INTEGER);
CREATE TABLE Points3dText (ObjectID INTEGER, X DOUBLE, Y DOUBLE, Z DOUBLE, Text TEXT);
CREATE TABLE Images (ImageID INTEGER PRIMARY KEY, ImagePath TEXT, Description TEXT,
  North DOUBLE, West DOUBLE, South DOUBLE, East DOUBLE, ServerGUID TEXT);
CREATE TABLE VRTApplicant (ProjectID INTEGER, ApplicantNo INTEGER, GUID TEXT);
CREATE TABLE IF NOT EXISTS Consumables (ConID INTEGER PRIMARY KEY, ConsumableName TEXT, ConType INTEGER, GUID TEXT);
