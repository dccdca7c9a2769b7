-- PrideNia database schema (SQL Server, T-SQL): the tables and indexes the library code reads and writes.
-- Run once against an empty database (the local MIVOLIX instance and the central server use the same schema).
-- Unique indexes carry the duplicate checks the code relies on (error 2601).

CREATE TABLE dbo.dbc_space (
    sp_id        int IDENTITY(1,1) NOT NULL,
    sp_name      nchar(40)     NOT NULL,
    sp_localpath nvarchar(255) NULL,
    sp_sharename nvarchar(255) NULL,
    sp_masternm  nchar(40)     NULL,
    CONSTRAINT PK_dbc_space PRIMARY KEY CLUSTERED (sp_id)
)
GO

CREATE TABLE dbo.dbc_user (
    us_id   int IDENTITY(1,1) NOT NULL,
    us_name nchar(50) NOT NULL,
    us_flag bit       NOT NULL DEFAULT (1),
    CONSTRAINT PK_dbc_user PRIMARY KEY CLUSTERED (us_id)
)
GO

CREATE TABLE dbo.dbc_user_group (
    ug_us_id int NOT NULL,
    ug_gp_id int NOT NULL,
    CONSTRAINT PK_dbc_user_group PRIMARY KEY CLUSTERED (ug_us_id, ug_gp_id)
)
GO

CREATE TABLE dbo.dbc_space_group (
    sg_sp_id int NOT NULL,
    sg_gp_id int NOT NULL,
    sg_accs  int NOT NULL DEFAULT (0),
    CONSTRAINT PK_dbc_space_group PRIMARY KEY CLUSTERED (sg_sp_id, sg_gp_id)
)
GO

CREATE TABLE dbo.dbc_master (
    master_id    int IDENTITY(1,1) NOT NULL,
    master_cd    nchar(20)     NOT NULL DEFAULT (''),
    master_name  nchar(40)     NOT NULL,
    master_sp_id int           NOT NULL,
    master_info  nvarchar(400) NULL,
    CONSTRAINT PK_dbc_master PRIMARY KEY CLUSTERED (master_id)
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_master_cd_name_sp ON dbo.dbc_master (master_cd, master_name, master_sp_id)
GO

CREATE TABLE dbo.dbc_master_group (
    mg_master_id int NOT NULL,
    mg_gp_id     int NOT NULL,
    mg_accs      int NOT NULL DEFAULT (0),
    CONSTRAINT PK_dbc_master_group PRIMARY KEY CLUSTERED (mg_master_id, mg_gp_id)
)
GO

CREATE TABLE dbo.dbc_attribute_master (
    am_master_id int          NOT NULL,
    am_fax       nvarchar(30) NULL
)
GO

CREATE TABLE dbo.dbc_task (
    tk_id     int IDENTITY(1,1) NOT NULL,
    tk_tasknm nchar(40)     NOT NULL,
    tk_sp_id  int           NOT NULL,
    tk_subid  int           NULL,
    tk_memo   nvarchar(400) NULL,
    CONSTRAINT PK_dbc_task PRIMARY KEY CLUSTERED (tk_id)
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_task_name_sub_sp ON dbo.dbc_task (tk_tasknm, tk_subid, tk_sp_id)
GO

CREATE TABLE dbo.dbc_file (
    file_id             bigint IDENTITY(1,1) NOT NULL,
    file_name           nchar(100) NOT NULL,
    file_content_type   nchar(20)  NULL,
    file_size           int        NOT NULL DEFAULT (0),
    file_create         datetime   NULL,
    file_update         datetime   NULL,
    file_thumbnail_flag bit        NOT NULL DEFAULT (0),
    CONSTRAINT PK_dbc_file PRIMARY KEY CLUSTERED (file_id)
)
GO

CREATE TABLE dbo.dbc_file_date (
    date_file_id bigint   NOT NULL,
    date_us_id   int      NOT NULL,
    date_date    datetime NOT NULL
)
GO

CREATE TABLE dbo.dbc_apkanri (
    ap_id   int IDENTITY(1,1) NOT NULL,
    ap_name nchar(50) NOT NULL,
    CONSTRAINT PK_dbc_apkanri PRIMARY KEY CLUSTERED (ap_id)
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_apkanri_name ON dbo.dbc_apkanri (ap_name)
GO

CREATE TABLE dbo.dbc_extension (
    ext_name  nchar(20) NOT NULL,
    ext_ap_id int       NOT NULL
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_extension_name ON dbo.dbc_extension (ext_name)
GO

CREATE TABLE dbo.dbc_fax (
    fx_id       int IDENTITY(1,1) NOT NULL,
    fx_flag     bit       NOT NULL DEFAULT (0),
    fx_datetime datetime  NULL,
    fx_job_id   nchar(50) NOT NULL,
    fx_faxnum   nchar(30) NULL,
    fx_status   nchar(20) NULL,
    fx_pages    int       NULL,
    fx_retry    int       NULL,
    fx_date     datetime  NULL,
    CONSTRAINT PK_dbc_fax PRIMARY KEY CLUSTERED (fx_id)
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_fax_job_id ON dbo.dbc_fax (fx_job_id)
GO

CREATE TABLE dbo.dbc_know (
    kw_id        bigint IDENTITY(1,1) NOT NULL,
    kw_name      nchar(40)     NOT NULL,
    kw_comment   nvarchar(200) NULL,
    kw_del_flag  bit           NOT NULL DEFAULT (0),
    kw_ap_id     int           NOT NULL,
    kw_us_id     int           NOT NULL,
    kw_tk_id     int           NOT NULL,
    kw_master_id int           NOT NULL,
    kw_file_id   bigint        NOT NULL,
    kw_sp_id     int           NOT NULL,
    kw_fx_id     int           NULL,
    CONSTRAINT PK_dbc_know PRIMARY KEY CLUSTERED (kw_id)
)
GO

CREATE TABLE dbo.dbc_editmode (
    ed_kw_id     bigint        NOT NULL,
    ed_flag      bit           NOT NULL DEFAULT (0),
    ed_date      datetime      NULL,
    ed_us_id     int           NOT NULL,
    ed_edit_path nvarchar(255) NULL,
    CONSTRAINT PK_dbc_editmode PRIMARY KEY CLUSTERED (ed_kw_id)
)
GO

CREATE TABLE dbo.dbc_rsmaster (
    rm_sp_id      int        NOT NULL,
    rm_us_id      int        NOT NULL,
    rm_masterlist nchar(100) NULL
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_rsmaster_sp_us ON dbo.dbc_rsmaster (rm_sp_id, rm_us_id)
GO

CREATE TABLE dbo.dbc_rstask (
    rt_sp_id    int        NOT NULL,
    rt_us_id    int        NOT NULL,
    rt_tasklist nchar(100) NULL
)
GO
CREATE UNIQUE NONCLUSTERED INDEX IX_dbc_rstask_sp_us ON dbo.dbc_rstask (rt_sp_id, rt_us_id)
GO

CREATE TABLE dbo.dbc_prodinfo (
    pi_code nchar(20) NOT NULL,
    CONSTRAINT PK_dbc_prodinfo PRIMARY KEY CLUSTERED (pi_code)
)
GO

CREATE TABLE dbo.dbc_history (
    hi_us_id    int        NOT NULL,
    hi_date     datetime   NOT NULL,
    hi_status   int        NOT NULL,
    hi_contents nchar(152) NULL
)
GO
ALTER TABLE dbo.dbc_history WITH CHECK ADD CONSTRAINT FK_dbc_history_dbc_user FOREIGN KEY (hi_us_id) REFERENCES dbo.dbc_user (us_id)
GO
