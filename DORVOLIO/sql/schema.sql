-- The point of sale's database on Microsoft SQL Server (T-SQL, one batch).
-- It creates the tables and columns that the app's SQL uses. The SQL Server stand-in
-- (stubs/SqlServer) runs it on each new database.
-- Money and quantities are float; columns that the reports sum without ISNULL are NOT NULL DEFAULT 0.

CREATE TABLE Categories (
    CategoryID int IDENTITY(1,1) PRIMARY KEY,
    CategoryName nvarchar(100) NULL
);

CREATE TABLE Products (
    ProductID int IDENTITY(1,1) PRIMARY KEY,
    BarCode nvarchar(50) NULL,
    UserCode nvarchar(50) NULL,
    ProductName nvarchar(200) NULL,
    ProductName3 nvarchar(50) NULL,
    PricePurchase float NULL,
    UnitPrice float NULL,
    UnitPrice2 float NULL,
    UnitPrice3 float NULL,
    UnitPrice4 float NULL,
    UnitPrice5 float NULL,
    Tax float NULL,
    Discount int NULL,
    UnitsInStock float NULL,
    QuantityPerUnit int NULL,
    QuantityPerUnit2nd int NULL,
    CategoryID int NULL,
    MarketingNO int NULL,
    Picture nvarchar(max) NULL,
    Image varbinary(max) NULL,
    StorageLocation nvarchar(100) NULL
);

CREATE TABLE Customers (
    CustomerID int IDENTITY(1,1) PRIMARY KEY,
    CompanyName nvarchar(200) NULL,
    Address nvarchar(200) NULL,
    Phone nvarchar(50) NULL,
    TaxNumber nvarchar(50) NULL,
    VIPID nvarchar(50) NULL,
    Remark nvarchar(max) NULL,
    PriceType int NULL,
    ConsumerOnOrder float NULL,
    LastPurchaseDate datetime NULL,
    Picture varbinary(max) NULL
);

CREATE TABLE Config (
    EmployeeID int IDENTITY(1,1) PRIMARY KEY,
    UserID nvarchar(50) NULL,
    Password nvarchar(50) NULL,
    EmployeName nvarchar(100) NULL,
    Email nvarchar(100) NULL,
    UidPublic nvarchar(100) NULL,
    PhotoServer nvarchar(200) NULL,
    Language nvarchar(20) NULL,
    Config bit NOT NULL DEFAULT 0,
    ReportDay bit NOT NULL DEFAULT 0,
    ReportMonth bit NOT NULL DEFAULT 0,
    ReportHide bit NOT NULL DEFAULT 0,
    OrderList bit NOT NULL DEFAULT 0,
    DelDB bit NOT NULL DEFAULT 0,
    Sale_Product_Customer bit NOT NULL DEFAULT 0,
    Purchase_PricePurchase bit NOT NULL DEFAULT 0,
    CustomerPay bit NOT NULL DEFAULT 0,
    Vouchers bit NOT NULL DEFAULT 0,
    GodMode bit NOT NULL DEFAULT 0,
    ProductionRecord int NOT NULL DEFAULT 0,
    FeePaymentRecord int NOT NULL DEFAULT 0,
    SalesRecord int NOT NULL DEFAULT 0,
    Picture varbinary(max) NULL,
    SupplierID int NOT NULL DEFAULT 0,
    PrinterIP nvarchar(100) NULL
);

CREATE TABLE Orders (
    OrderID int IDENTITY(1,1) PRIMARY KEY,
    CustomerID int NULL,
    EmployeeID int NULL,
    OrderDate datetime NULL,
    Status nvarchar(50) NULL,
    SubTotal float NOT NULL DEFAULT 0,
    Receivd float NOT NULL DEFAULT 0,
    Cash float NOT NULL DEFAULT 0,
    VISA float NOT NULL DEFAULT 0,
    Bank float NOT NULL DEFAULT 0,
    PayOthers float NOT NULL DEFAULT 0,
    Remark nvarchar(max) NULL,
    ShipAddress nvarchar(200) NULL,
    AlbaranID nvarchar(50) NULL,
    FacturaID nvarchar(50) NULL,
    fjson nvarchar(max) NULL
);

CREATE TABLE [Order Details] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    OrderID int NOT NULL,
    ProductID int NULL,
    BarCode nvarchar(50) NULL,
    ProductName nvarchar(200) NULL,
    UnitPrice float NOT NULL DEFAULT 0,
    Quantity float NOT NULL DEFAULT 0,
    Discount int NOT NULL DEFAULT 0,
    Tax float NOT NULL DEFAULT 0,
    QuantityPerUnit int NOT NULL DEFAULT 1
);

CREATE TABLE Suppliers (
    SupplierID int IDENTITY(1,1) PRIMARY KEY,
    CompanyName nvarchar(200) NULL,
    Phone nvarchar(50) NULL,
    City nvarchar(100) NULL,
    Address nvarchar(200) NULL
);

CREATE TABLE Purchases (
    PurchaseID int IDENTITY(1,1) PRIMARY KEY,
    SupplierID int NULL,
    PurchaseDate datetime NULL,
    Status nvarchar(50) NULL,
    SubTotal float NOT NULL DEFAULT 0,
    Remark nvarchar(max) NULL,
    OrderOnline nvarchar(max) NULL,
    IP nvarchar(100) NULL
);

CREATE TABLE [Purchase Details] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    PurchaseID int NOT NULL,
    ProductID int NULL,
    BarCode nvarchar(50) NULL,
    ProductName nvarchar(200) NULL,
    UnitPrice float NOT NULL DEFAULT 0,
    Quantity float NOT NULL DEFAULT 0
);

CREATE TABLE SaleLog (
    ID int IDENTITY(1,1) PRIMARY KEY,
    OrderID int NULL,
    LogDate datetime NULL,
    Remark nvarchar(max) NULL,
    EmployeeID int NULL,
    IP nvarchar(100) NULL
);

CREATE TABLE TaskList (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Task nvarchar(200) NULL
);
