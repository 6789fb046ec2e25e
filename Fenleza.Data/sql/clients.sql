-- Clients database (the registry's CBFile): the tables and columns that Fenleza.Data reads.
CREATE TABLE IF NOT EXISTS Config (ClientID INTEGER, UserName TEXT, Domain TEXT, Value1 TEXT);
CREATE TABLE ClientBudget (ClientID INTEGER, ID INTEGER PRIMARY KEY, ChildName TEXT, ChildMDB TEXT, ChildType TEXT,
  GUID TEXT);
