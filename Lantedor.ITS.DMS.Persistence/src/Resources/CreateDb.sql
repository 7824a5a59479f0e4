-- ***** CX Script
-- Creates the DMS plug-in tables: one per model (table = class name, column = property,
-- Id the identity key), and the two tables that link library messages to tags.
GO

-- Create tables
CREATE TABLE [dbo].[Dms](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsEntityGuid] [uniqueidentifier] NOT NULL,
      [DmsLocation] [nvarchar](255) NULL,
      [DmsHeightPixels] [int] NOT NULL,
      [DmsWidthPixels] [int] NOT NULL,
      [DmsFontGuid] [uniqueidentifier] NOT NULL,
 CONSTRAINT [PK_Dms] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsStatus](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsEntityGuid] [uniqueidentifier] NOT NULL,
      [DmsCurrentMode] [int] NOT NULL,
      [DmsLastCommTime] [datetime2](7) NOT NULL,
      [DmsCurrentMsgMulti] [nvarchar](max) NULL,
      [DmsCustomMsgMulti] [nvarchar](max) NULL,
      [DmsCustomMsgPriority] [tinyint] NOT NULL,
      [DmsCustomMsgBeacons] [bit] NOT NULL,
      [DmsCustomMsgSelected] [bit] NOT NULL,
 CONSTRAINT [PK_DmsStatus] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsFont](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsFontGuid] [uniqueidentifier] NOT NULL,
      [DmsFontXml] [nvarchar](max) NULL,
      [IsDefault] [bit] NOT NULL,
 CONSTRAINT [PK_DmsFont] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsSignFont](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsEntityGuid] [uniqueidentifier] NOT NULL,
      [DmsFontIndex] [int] NOT NULL,
      [DmsFontXml] [nvarchar](max) NULL,
 CONSTRAINT [PK_DmsSignFont] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsGraphic](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsEntityGuid] [uniqueidentifier] NOT NULL,
      [GraphicIndex] [int] NOT NULL,
      [DmsGraphicsJson] [nvarchar](max) NULL,
 CONSTRAINT [PK_DmsGraphic] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsPhrase](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [IsBlackList] [bit] NOT NULL,
      [PhraseRegex] [nvarchar](max) NULL,
      [PhraseGuid] [uniqueidentifier] NOT NULL,
 CONSTRAINT [PK_DmsPhrase] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsCategoryFilter](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [Category] [nvarchar](255) NULL,
      [DmsEntityGuid] [uniqueidentifier] NOT NULL,
 CONSTRAINT [PK_DmsCategoryFilter] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsTag](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [Name] [nvarchar](255) NULL,
      [DisplayName] [nvarchar](255) NULL,
 CONSTRAINT [PK_DmsTag] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsRoleLibraryMsg](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [LibraryMsgGuid] [uniqueidentifier] NOT NULL,
      [Name] [nvarchar](255) NULL,
      [Category] [nvarchar](255) NULL,
      [Rank] [int] NOT NULL,
      [Priority] [bit] NOT NULL,
      [Selected] [bit] NOT NULL,
      [Activated] [bit] NOT NULL,
      [MsgBeaconsActive] [bit] NOT NULL,
      [MsgDurationMins] [int] NOT NULL,
      [MsgMulti] [nvarchar](max) NULL,
      [MsgOwner] [nvarchar](255) NULL,
      [MsgOwnerIpJson] [nvarchar](max) NULL,
      [MsgPriority] [tinyint] NOT NULL,
 CONSTRAINT [PK_DmsRoleLibraryMsg] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

CREATE TABLE [dbo].[DmsSignLibraryMsg](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsGuid] [uniqueidentifier] NOT NULL,
      [DmsSignLibraryMsgGuid] [uniqueidentifier] NOT NULL,
      [ParentMsgGuid] [uniqueidentifier] NOT NULL,
      [Name] [nvarchar](255) NULL,
      [Category] [nvarchar](255) NULL,
      [Rank] [int] NOT NULL,
      [Priority] [bit] NOT NULL,
      [Selected] [bit] NOT NULL,
      [Activated] [bit] NOT NULL,
      [MsgBeaconsActive] [bit] NOT NULL,
      [MsgDurationMins] [int] NOT NULL,
      [MsgMulti] [nvarchar](max) NULL,
      [MsgOwner] [nvarchar](255) NULL,
      [MsgOwnerIpJson] [nvarchar](max) NULL,
      [MsgPriority] [tinyint] NOT NULL,
 CONSTRAINT [PK_DmsSignLibraryMsg] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

-- The tag links have no Id column: the handlers read them with SELECT * joins that Dapper
-- splits on Id. Deleting a message or a tag deletes its links.
CREATE TABLE [dbo].[DmsRoleLibraryMsgTag](
      [DmsRoleLibraryMsgId] [int] NOT NULL,
      [DmsTagId] [int] NOT NULL,
 CONSTRAINT [PK_DmsRoleLibraryMsgTag] PRIMARY KEY CLUSTERED ([DmsRoleLibraryMsgId] ASC, [DmsTagId] ASC),
 CONSTRAINT [FK_DmsRoleLibraryMsgTag_DmsRoleLibraryMsg] FOREIGN KEY ([DmsRoleLibraryMsgId])
      REFERENCES [dbo].[DmsRoleLibraryMsg] ([Id]) ON DELETE CASCADE,
 CONSTRAINT [FK_DmsRoleLibraryMsgTag_DmsTag] FOREIGN KEY ([DmsTagId])
      REFERENCES [dbo].[DmsTag] ([Id]) ON DELETE CASCADE
)
GO

CREATE TABLE [dbo].[DmsSignLibraryMsgTag](
      [DmsSignLibraryMsgId] [int] NOT NULL,
      [DmsTagId] [int] NOT NULL,
 CONSTRAINT [PK_DmsSignLibraryMsgTag] PRIMARY KEY CLUSTERED ([DmsSignLibraryMsgId] ASC, [DmsTagId] ASC),
 CONSTRAINT [FK_DmsSignLibraryMsgTag_DmsSignLibraryMsg] FOREIGN KEY ([DmsSignLibraryMsgId])
      REFERENCES [dbo].[DmsSignLibraryMsg] ([Id]) ON DELETE CASCADE,
 CONSTRAINT [FK_DmsSignLibraryMsgTag_DmsTag] FOREIGN KEY ([DmsTagId])
      REFERENCES [dbo].[DmsTag] ([Id]) ON DELETE CASCADE
)
GO

-- Timestamp is datetime2: the log cleanup compares it with a round-trip ("O") date string.
CREATE TABLE [dbo].[DmsMessageLog](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [DmsGuid] [uniqueidentifier] NOT NULL,
      [Timestamp] [datetime2](7) NOT NULL,
      [Initiator] [nvarchar](255) NULL,
      [MessageMulti] [nvarchar](max) NULL,
      [Beacons] [bit] NOT NULL,
 CONSTRAINT [PK_DmsMessageLog] PRIMARY KEY CLUSTERED ([Id] ASC)
)
GO

-- A log's page images go with the log when the cleanup deletes it.
CREATE TABLE [dbo].[DmsMessageLogPageImage](
      [Id] [int] IDENTITY(1,1) NOT NULL,
      [MessageLogId] [int] NOT NULL,
      [PageNumber] [int] NOT NULL,
      [ImageString] [nvarchar](max) NULL,
 CONSTRAINT [PK_DmsMessageLogPageImage] PRIMARY KEY CLUSTERED ([Id] ASC),
 CONSTRAINT [FK_DmsMessageLogPageImage_DmsMessageLog] FOREIGN KEY ([MessageLogId])
      REFERENCES [dbo].[DmsMessageLog] ([Id]) ON DELETE CASCADE
)
GO
