CREATE TABLE Users (
    UserName TEXT PRIMARY KEY,
    PasswordHash TEXT NOT NULL,
    WindowsName TEXT,
    Theme TEXT,
    OpenNewWindows INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE UserSessions (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserName TEXT NOT NULL,
    SessionId TEXT NOT NULL,
    WindowsName TEXT,
    LoginTime TEXT NOT NULL,
    LogoutTime TEXT,
    LastActivity TEXT
);
CREATE TABLE UserAccess (
    UserName TEXT NOT NULL,
    AccessId INTEGER NOT NULL,
    PRIMARY KEY (UserName, AccessId)
);
CREATE TABLE SessionValues (
    SessionId TEXT NOT NULL,
    Name TEXT NOT NULL,
    Value TEXT,
    PRIMARY KEY (SessionId, Name)
);
CREATE TABLE AccessItems (
    AccessId INTEGER PRIMARY KEY,
    Description TEXT NOT NULL
);
CREATE TABLE Locations (
    LocationId INTEGER PRIMARY KEY,
    Name TEXT,
    Latitude DOUBLE,
    Longitude DOUBLE
);
CREATE TABLE Preferences (
    UserName TEXT NOT NULL,
    Moniker TEXT NOT NULL,
    Page TEXT NOT NULL,
    Data TEXT,
    PRIMARY KEY (UserName, Moniker, Page)
);
