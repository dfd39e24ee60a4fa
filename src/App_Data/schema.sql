CREATE TABLE Courses (CourseId INTEGER PRIMARY KEY AUTOINCREMENT, CourseCode nvarchar, CourseName nvarchar);
CREATE TABLE Albums (AlbumId INTEGER PRIMARY KEY AUTOINCREMENT, Name nvarchar, Year nvarchar, CourseId int NOT NULL, Active bit NOT NULL);
CREATE TABLE UserProfiles (UserId INTEGER PRIMARY KEY AUTOINCREMENT, UserName nvarchar, FullName nvarchar, UCO int NOT NULL);
CREATE TABLE Photos (PhotoId INTEGER PRIMARY KEY AUTOINCREMENT, AlbumId int NOT NULL, UserId int NOT NULL, Name nvarchar(30) NOT NULL, FileName nvarchar, isPublic bit NOT NULL);
CREATE TABLE Comments (CommentId INTEGER PRIMARY KEY AUTOINCREMENT, PhotoId int NOT NULL, CommentAuthor nvarchar, Created datetime NOT NULL, Summary nvarchar(50) NOT NULL, Content nvarchar(300) NOT NULL);
CREATE TABLE CustomEvents (CustomEventId INTEGER PRIMARY KEY AUTOINCREMENT, identifier int NOT NULL, Type nvarchar, Message nvarchar, Time datetime NOT NULL);
CREATE TRIGGER PhotoCommentsCascade AFTER DELETE ON Photos BEGIN DELETE FROM Comments WHERE PhotoId = old.PhotoId; END;
