CREATE TABLE [dbo].[_tables] (
    [TBL_Index] [int] NOT NULL ,
    [TBL_ParentIndex] [int] NULL ,
    [TBL_Caption] [nvarchar] (255) NULL ,
    [TBL_Description] [nvarchar](max) NULL ,
    [TBL_Order] [int] NULL ,
    [TBL_Author] [nvarchar] (255) NULL ,
    [TBL_Enabled] [bit] NULL ,
    [TBL_CreatedTime] [datetime] NULL ,
    [TBL_Private] [bit] NULL ,
    [TBL_Group] [nvarchar] (255) NULL ,
    [TBL_Tag] [nvarchar](max) NULL
);
CREATE TABLE [dbo].[_fields] (
    [_auto_id] [int] IDENTITY (1, 1) NOT NULL ,
    [INF_TBL_Index] [int] NOT NULL ,
    [INF_FieldName] [nvarchar] (255) NOT NULL ,
    [INF_Caption] [nvarchar] (255) NULL ,
    [INF_Description] [nvarchar](max) NULL ,
    [INF_Size] [decimal] NULL ,
    [INF_DefaultValue] [nvarchar](max) NULL ,
    [INF_Order] [int] NULL ,
    [INF_Private] [bit] NULL ,
    [INF_Group] [nvarchar] (255) NULL ,
    [INF_DisplayFormat] [nvarchar] (255) NULL ,
    [INF_InputMask] [nvarchar] (255) NULL ,
    [INF_ControlEnabled] [bit] NULL ,
    [INF_ControlClassName] [nvarchar] (255) NULL ,
    [INF_ControlSettings] [nvarchar](max) NULL ,
    [INF_ControlOptions] [nvarchar](max) NULL ,
    [INF_ExpressionType] [nvarchar] (50) NULL ,
    [INF_ExpressionString] [nvarchar](max) NULL ,
    [INF_LookupEnabled] [bit] NULL ,
    [INF_LookupFilePath] [nvarchar](max) NULL ,
    [INF_LookupTableIndex] [int] NULL ,
    [INF_LookupFilterEnabled] [bit] NULL ,
    [INF_LookupFilterString] [nvarchar](max) NULL ,
    [INF_LookupKeyField] [nvarchar] (255) NULL
);
CREATE TABLE [dbo].[_settings] (
    [SET_TBL_Index] [int] NOT NULL ,
    [SET_FieldName] [nvarchar] (255) NOT NULL ,
    [SET_Key] [nvarchar] (255) NOT NULL ,
    [SET_StringValue] [nvarchar](max) NULL ,
    [SET_BinaryValue] [image] NULL
);
CREATE TABLE [dbo].[_lookups] (
    [LUP_TBL_Index] [int] NOT NULL ,
    [LUP_FieldName] [nvarchar] (255) NOT NULL ,
    [LUP_DisplayOrder] [int] NULL ,
    [LUP_DisplayCaption] [nvarchar] (255) NULL ,
    [LUP_DisplayField] [nvarchar] (255) NULL
);
CREATE TABLE [dbo].[_tags] (
    [TAG_TBL_Index] [int] NOT NULL ,
    [TAG_Data_auto_id] [bigint] NOT NULL ,
    [TAG_text] [nvarchar](max) NULL
)
