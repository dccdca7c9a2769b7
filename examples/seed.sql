-- Seed data for the examples and the tests: what the installer and the administrator leave in the
-- local (MIVOLIX) and the server database. Loaded by `Examples.exe Setup`, which sets the SQLCMD
-- variables $(StorageRoot) (the FileBoxes' folders) and $(LoginUser) (this machine's login name).
-- Groups: 1 Administrators, 2 営業, 3 閲覧.
DELETE FROM dbc_history
DELETE FROM dbc_editmode
DELETE FROM dbc_know
DELETE FROM dbc_file
DELETE FROM dbc_file_date
DELETE FROM dbc_fax
DELETE FROM dbc_rsmaster
DELETE FROM dbc_rstask
DELETE FROM dbc_extension
DELETE FROM dbc_apkanri
DELETE FROM dbc_task
DELETE FROM dbc_attribute_master
DELETE FROM dbc_master_group
DELETE FROM dbc_master
DELETE FROM dbc_space_group
DELETE FROM dbc_space
DELETE FROM dbc_user_group
DELETE FROM dbc_user
DELETE FROM dbc_prodinfo
DBCC CHECKIDENT ('dbc_space', RESEED, 0)
DBCC CHECKIDENT ('dbc_user', RESEED, 0)
DBCC CHECKIDENT ('dbc_master', RESEED, 0)
DBCC CHECKIDENT ('dbc_task', RESEED, 0)
DBCC CHECKIDENT ('dbc_file', RESEED, 0)
DBCC CHECKIDENT ('dbc_know', RESEED, 0)
DBCC CHECKIDENT ('dbc_apkanri', RESEED, 0)
DBCC CHECKIDENT ('dbc_fax', RESEED, 0)
GO

-- Users 1 to 3: the login user (an administrator), 山田 (営業), 佐藤 (閲覧).
INSERT INTO dbc_user (us_name, us_flag) VALUES (N'$(LoginUser)', 1)
INSERT INTO dbc_user (us_name, us_flag) VALUES (N'山田', 1)
INSERT INTO dbc_user (us_name, us_flag) VALUES (N'佐藤', 1)
INSERT INTO dbc_user_group (ug_us_id, ug_gp_id) VALUES (1, 1)
INSERT INTO dbc_user_group (ug_us_id, ug_gp_id) VALUES (1, 2)
INSERT INTO dbc_user_group (ug_us_id, ug_gp_id) VALUES (2, 2)
INSERT INTO dbc_user_group (ug_us_id, ug_gp_id) VALUES (3, 3)
GO

-- FileBoxes 1 営業部 and 2 総務部, with their local and share folders.
INSERT INTO dbc_space (sp_name, sp_localpath, sp_sharename, sp_masternm) VALUES (N'営業部', N'$(StorageRoot)/Local/eigyo', N'$(StorageRoot)/Server/eigyo', N'顧客')
INSERT INTO dbc_space (sp_name, sp_localpath, sp_sharename, sp_masternm) VALUES (N'総務部', N'$(StorageRoot)/Local/somu', N'$(StorageRoot)/Server/somu', NULL)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (1, 1, 4)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (1, 2, 3)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (1, 3, 1)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (2, 1, 4)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (2, 2, 1)
-- FileBox 3 経理部 for the folder registration (EntryDir): its folders end with a separator, as the installer stores them.
INSERT INTO dbc_space (sp_name, sp_localpath, sp_sharename, sp_masternm) VALUES (N'経理部', N'$(StorageRoot)/Local/keiri/', N'$(StorageRoot)/Server/keiri/', NULL)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (3, 1, 4)
INSERT INTO dbc_space_group (sg_sp_id, sg_gp_id, sg_accs) VALUES (3, 2, 3)
GO

-- Masters 1 未設定, 2 顧客, 3 役員 (administrators only) in 営業部; 4 未設定 in 総務部.
INSERT INTO dbc_master (master_cd, master_name, master_sp_id, master_info) VALUES (N'', N'未設定', 1, N'')
INSERT INTO dbc_master (master_cd, master_name, master_sp_id, master_info) VALUES (N'C01', N'顧客', 1, N'')
INSERT INTO dbc_master (master_cd, master_name, master_sp_id, master_info) VALUES (N'X01', N'役員', 1, N'')
INSERT INTO dbc_master (master_cd, master_name, master_sp_id, master_info) VALUES (N'', N'未設定', 2, N'')
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (1, 1, 4)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (1, 2, 3)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (1, 3, 1)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (2, 1, 4)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (2, 2, 3)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (2, 3, 1)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (3, 1, 4)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (3, 2, 0)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (4, 1, 4)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (4, 2, 1)
INSERT INTO dbc_attribute_master (am_master_id, am_fax) VALUES (2, N'0312345678')
-- Master 5 未設定 in 経理部.
INSERT INTO dbc_master (master_cd, master_name, master_sp_id, master_info) VALUES (N'', N'未設定', 3, N'')
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (5, 1, 4)
INSERT INTO dbc_master_group (mg_master_id, mg_gp_id, mg_accs) VALUES (5, 2, 3)
GO

-- Tasks 1 見積 with its sub-task 2 見積回答, the fax definition tasks 3 and 4 in 営業部; 5 庶務 in 総務部.
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'見積', 1, NULL, N'')
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'見積回答', 1, 1, N'')
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'Fax送信システム定義', 1, NULL, N'')
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'Fax受信システム定義', 1, NULL, N'')
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'庶務', 2, NULL, N'')
-- The fax definition tasks 6 and 7 of 経理部.
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'Fax送信システム定義', 3, NULL, N'')
INSERT INTO dbc_task (tk_tasknm, tk_sp_id, tk_subid, tk_memo) VALUES (N'Fax受信システム定義', 3, NULL, N'')
GO

-- Applications: 1 テキストファイル for .txt.
INSERT INTO dbc_apkanri (ap_name) VALUES (N'テキストファイル')
INSERT INTO dbc_extension (ext_name, ext_ap_id) VALUES (N'txt', 1)
GO
