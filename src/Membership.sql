-- BelvaLix.Membership on SQL Server: the tables and the stored procedures that SqlUserProvider and
-- SqlXmlRoleProvider call. Batches are split by GO.

CREATE TABLE [User] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [UserID] nvarchar(50) NOT NULL UNIQUE,
    [Name] nvarchar(50) NULL,
    [Sex] bit NOT NULL,
    [Profile] ntext NULL,
    [Status] int NOT NULL,
    [Password] nvarchar(50) NULL,
    [RegisterTime] datetime NOT NULL,
    [LastLoginTime] datetime NULL,
    [LastUpdateTime] datetime NULL
)
GO
CREATE TABLE [Role] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [RoleID] nvarchar(50) NOT NULL UNIQUE,
    [RoleName] nvarchar(50) NOT NULL,
    [Manager] nvarchar(500) NOT NULL
)
GO
CREATE TABLE [UserRole] (
    [UserID] nvarchar(50) NOT NULL,
    [RoleID] nvarchar(50) NOT NULL
)
GO

CREATE PROCEDURE AddUser @UserID nvarchar(50), @Name nvarchar(50), @Sex bit, @Profile ntext, @Status int, @Password nvarchar(50) AS
INSERT INTO [User] ([UserID], [Name], [Sex], [Profile], [Status], [Password], [RegisterTime])
VALUES (@UserID, @Name, @Sex, @Profile, @Status, @Password, GETDATE());
GO
CREATE PROCEDURE ChangeUser @UserID nvarchar(50), @Name nvarchar(50), @Sex bit, @Profile ntext, @Status int AS
UPDATE [User] SET [Name] = @Name, [Sex] = @Sex, [Profile] = @Profile, [Status] = @Status, [LastUpdateTime] = GETDATE()
WHERE [UserID] = @UserID;
GO
CREATE PROCEDURE DeleteUser @UserID nvarchar(50) AS
DELETE FROM [UserRole] WHERE [UserID] = @UserID;
DELETE FROM [User] WHERE [UserID] = @UserID;
GO
CREATE PROCEDURE GetUser @UserID nvarchar(50) AS
SELECT [ID], [UserID], [Name], [Sex], [Profile], [Status], [RegisterTime], [LastLoginTime], [LastUpdateTime]
FROM [User] WHERE [UserID] = @UserID;
GO
CREATE PROCEDURE GetUsers AS
SELECT [ID], [UserID], [Name], [Sex], [Status], [RegisterTime], [LastLoginTime], [LastUpdateTime] FROM [User];
GO
CREATE PROCEDURE GetUsersbyStatus @status int AS
SELECT [ID], [UserID], [Name], [Sex], [Status], [RegisterTime], [LastLoginTime], [LastUpdateTime]
FROM [User] WHERE [Status] = @status;
GO
CREATE PROCEDURE CheckLogin @UserID nvarchar(50), @password nvarchar(50), @result bit OUTPUT AS
UPDATE [User] SET [LastLoginTime] = GETDATE() WHERE [UserID] = @UserID AND [Password] = @password;
SELECT @result = COUNT(*) FROM [User] WHERE [UserID] = @UserID AND [Password] = @password;
GO
CREATE PROCEDURE ChangePassword @UserID nvarchar(50), @oldpassword nvarchar(50), @newpassword nvarchar(50) AS
UPDATE [User] SET [Password] = @newpassword WHERE [UserID] = @UserID AND [Password] = @oldpassword;
GO
CREATE PROCEDURE ChangePassword2 @UserID nvarchar(50), @password nvarchar(50) AS
UPDATE [User] SET [Password] = @password WHERE [UserID] = @UserID;
GO

CREATE PROCEDURE AddRole @RoleID nvarchar(50), @RoleName nvarchar(50), @Manager nvarchar(500) AS
INSERT INTO [Role] ([RoleID], [RoleName], [Manager]) VALUES (@RoleID, @RoleName, @Manager);
GO
CREATE PROCEDURE ChangeRole @RoleID nvarchar(50), @RoleName nvarchar(50) AS
UPDATE [Role] SET [RoleName] = @RoleName WHERE [RoleID] = @RoleID;
GO
CREATE PROCEDURE Deleterole @RoleID nvarchar(50) AS
DELETE FROM [UserRole] WHERE [RoleID] = @RoleID;
DELETE FROM [Role] WHERE [RoleID] = @RoleID;
GO
CREATE PROCEDURE GetRole @RoleID nvarchar(50) AS
SELECT [ID], [RoleID], [RoleName], [Manager] FROM [Role] WHERE [RoleID] = @RoleID;
GO
CREATE PROCEDURE GetRoles AS
SELECT [ID], [RoleID], [RoleName], [Manager] FROM [Role];
GO
CREATE PROCEDURE GetUserRoles @UserID nvarchar(50) AS
SELECT r.[RoleID], r.[RoleName], r.[Manager] FROM [Role] r INNER JOIN [UserRole] ur ON ur.[RoleID] = r.[RoleID]
WHERE ur.[UserID] = @UserID;
GO
CREATE PROCEDURE GetManagerRoles @UserID nvarchar(50) AS
SELECT [ID], [RoleID], [RoleName], [Manager] FROM [Role]
WHERE CONCAT(',', [Manager], ',') LIKE CONCAT('%,', @UserID, ',%');
GO
CREATE PROCEDURE GetRoleUsers @RoleID nvarchar(50) AS
SELECT u.[UserID], u.[Name] FROM [User] u INNER JOIN [UserRole] ur ON ur.[UserID] = u.[UserID]
WHERE ur.[RoleID] = @RoleID;
GO
CREATE PROCEDURE AddUserToRole @UserID nvarchar(50), @RoleID nvarchar(50) AS
INSERT INTO [UserRole] ([UserID], [RoleID]) SELECT @UserID, @RoleID
WHERE NOT EXISTS (SELECT 1 FROM [UserRole] WHERE [UserID] = @UserID AND [RoleID] = @RoleID);
GO
CREATE PROCEDURE RemoveUserInRole @UserID nvarchar(50), @RoleID nvarchar(50) AS
DELETE FROM [UserRole] WHERE [UserID] = @UserID AND [RoleID] = @RoleID;
GO
