-- 主数据库（SQLiter() 打开的文件）的结构，新建数据库文件时由 SQLiter 执行。
-- 最近登录的用户（Bus.Tools.RecentLogin）。
CREATE TABLE recent_login (
    uname TEXT NOT NULL PRIMARY KEY,
    upwd TEXT,
    autologin INTEGER NOT NULL DEFAULT 0,
    lastlogin DATETIME
);
-- 班级、班级与用户的关系、用户（RecentLogin 按园 ID 列出各班的登录用户名）。
CREATE TABLE Classes (
    ID INTEGER NOT NULL PRIMARY KEY,
    tName TEXT,
    Stus INTEGER NOT NULL DEFAULT 0,
    GID INTEGER
);
CREATE TABLE TClassRelat (
    CID INTEGER NOT NULL,
    UserID INTEGER NOT NULL
);
CREATE TABLE Users (
    ID INTEGER NOT NULL PRIMARY KEY,
    uName TEXT
);
