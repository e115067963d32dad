CREATE TABLE People (
  PersonID uniqueidentifier NOT NULL PRIMARY KEY,
  FirstName nvarchar NOT NULL,
  LastName nvarchar NOT NULL
);
