CREATE TABLE ReserveInfo (
    ReserveID int IDENTITY(1,1) PRIMARY KEY,
    CheckStatue nvarchar(10),
    ReserveDate date,
    ReserveTimeIndex nvarchar(10),
    ReserveTimeSpan nvarchar(50),
    SupplierName nvarchar(100),
    Contact nvarchar(50),
    ContactMoblie nvarchar(50),
    CarLicense nvarchar(20),
    CarType nvarchar(50),
    DriverName nvarchar(50),
    DriverMoblie nvarchar(50),
    Remark nvarchar(500)
);

CREATE TABLE SendOAName (
    SendType nvarchar(20),
    SendName nvarchar(50)
);

CREATE TABLE UploadFile (
    FileName nvarchar(200),
    ReFileName nvarchar(200),
    FilePath nvarchar(500),
    InsertTime nvarchar(20),
    Source nvarchar(50),
    ReverseID int
);
