-- Stand-in: the SBO company host's own tables, in plain form, and the tables that the product's
-- providers keep.

-- Registered user tables: the name without @, its description and table type.
CREATE TABLE user_table (name varchar(20) PRIMARY KEY, description varchar(100) NOT NULL, table_type varchar(20) NOT NULL);

-- User-defined objects and their columns.
CREATE TABLE user_object (code varchar(20) PRIMARY KEY, name varchar(100) NOT NULL, table_name varchar(20) NOT NULL REFERENCES user_table,
    object_type varchar(20) NOT NULL, can_find boolean NOT NULL, can_create_default_form boolean NOT NULL);
CREATE TABLE user_object_field (code varchar(20) REFERENCES user_object, column_name varchar(50), flag boolean NOT NULL, PRIMARY KEY (code, column_name));

-- User fields of user tables, each the column U_<name> of its table.
CREATE TABLE user_field (table_name varchar(20), name varchar(50), description varchar(100), field_type varchar(20), PRIMARY KEY (table_name, name));

-- The product's extensions, report types and workflows; a workflow of object type PMX_WFSC is a script.
CREATE TABLE pmx_extension (Code varchar(50) PRIMARY KEY, Name varchar(100), ExtensionTypeCode varchar(50), Type text);
CREATE TABLE pmx_report_type (Code varchar(50) PRIMARY KEY, Name varchar(100), Locked boolean NOT NULL);
CREATE TABLE pmx_workflow (InternalKey serial PRIMARY KEY, Name varchar(100) NOT NULL, ObjType varchar(20) NOT NULL DEFAULT 'PMX_WFSC',
    ExecutionType varchar(20), Source text);
