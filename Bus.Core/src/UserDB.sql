-- 用户数据库（Pather.UserDBFile）的结构，新建该文件时由 SQLiter 执行（Bus.Core 在 UserInfo.InitLoginInfo 中登记）。
-- 班级的媒体文件（BusFile、FilePool）：Local 位 2 表示在上传队列中（尚未提交），Stus 为 FileState，cLen 为文件长度，VQ 为视频质量。
CREATE TABLE Files (
    FID TEXT NOT NULL PRIMARY KEY COLLATE NOCASE,
    ClassID INTEGER NOT NULL,
    TermID INTEGER NOT NULL,
    TagID INTEGER NOT NULL DEFAULT 0,
    Path TEXT,
    Local INTEGER NOT NULL DEFAULT 0,
    Stus INTEGER NOT NULL DEFAULT 0,
    cLen INTEGER NOT NULL DEFAULT 0,
    VQ INTEGER NOT NULL DEFAULT 0,
    Intime TEXT
);
-- 孩子的登录记录（LoginInfo），重复取回的记录由 REPLACE 合并。
CREATE TABLE UserLogin (
    UserID INTEGER NOT NULL,
    ChildID INTEGER NOT NULL,
    Client INTEGER,
    IP TEXT,
    Info TEXT,
    LoginTime TEXT NOT NULL,
    PRIMARY KEY (UserID, ChildID, LoginTime)
);
-- 记录模版（RecordModel）。
CREATE TABLE Model (
    ID INTEGER NOT NULL PRIMARY KEY,
    MXML TEXT,
    Change TEXT,
    Intime TEXT
);
-- 孩子在各页面实例上的值（RecordPage、RecordValue），每个孩子、实例、学期、模版一行；Stus 为 1 表示尚待提交。
-- ChildID 声明为 INT，读出为 Int32（RecordPage.LoadValueData 直接拆箱为 int）。
CREATE TABLE RecordData (
    ChildID INT NOT NULL,
    Data TEXT,
    Stus INTEGER NOT NULL DEFAULT 0,
    OID INTEGER NOT NULL,
    CTID INTEGER NOT NULL,
    MID INTEGER NOT NULL,
    PRIMARY KEY (ChildID, OID, CTID, MID)
);
-- 文字素材（TextWords）：ID 为负表示仅在本地，UserID 为 0 表示公共素材。
CREATE TABLE TextWords (
    ID INTEGER NOT NULL PRIMARY KEY,
    Words TEXT,
    UserID INTEGER NOT NULL DEFAULT 0,
    GroupID INTEGER NOT NULL DEFAULT 0,
    Tags TEXT,
    Stus INTEGER NOT NULL DEFAULT 0,
    Change TEXT,
    Intime TEXT
);
