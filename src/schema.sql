-- The tables that Clientexportenabled reads and writes, with only the columns that it uses.
-- clientqg.clientqg is an object column in Oracle; here it is a STRUCT.
create table spechead (uniquehead integer, childgift integer, subslookup integer);
create table client (name varchar, cspechead integer, usernumber varchar, updatedd date, weburl varchar, personexternal varchar);
create table retailqg (code varchar, retailqg varchar, make_rule_001 varchar, make_rule_002 varchar);
create table clientqg (clientqg struct(field1 varchar, field2 varchar, field3 varchar, moretext1 varchar, moretext2 varchar, moretext3 varchar,
    moretext4 varchar, moretext5 varchar, attention varchar, note varchar, mFdate varchar, instruct varchar, code varchar, waddress varchar,
    ipaddress varchar, uniqnumb varchar, name varchar, fax varchar, boardno varchar, phoneadd varchar, firmnumber varchar, active integer, updatedd date));
create table userimportfilesstat (userid varchar, importdate timestamp, importtype varchar, filename varchar, errorfile varchar, errormessage varchar,
    errorcount integer, rowsread bigint, rowswritten bigint, filelength bigint, filedate timestamp, rowsrejected integer, seconds double);
