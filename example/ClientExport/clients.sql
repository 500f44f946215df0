-- Example rows: two firms (F1, F2), one inactive client, and Acme, reached through spechead and client for the modified select.
insert into spechead values (1, 0, 1);
insert into client values ('Acme', 1, 'U100', date '2026-03-15', 'acme.test', '005');
insert into retailqg values ('Acme', '5550000000', 'R1', 'R2');
insert into clientqg values
    ({'field1': 'C001', 'field2': 'AC1', 'field3': 'X1', 'moretext1': 'RETAIL', 'moretext2': 'Ann', 'moretext3': 'B', 'moretext4': 'Lee', 'moretext5': 'Acme',
      'attention': '12 Main St', 'note': 'Springfield', 'mFdate': 'IL', 'instruct': '62701', 'code': 'ann@acme.test', 'waddress': '2175550100',
      'ipaddress': '2175550101', 'uniqnumb': 'EQ', 'name': 'ACME', 'fax': 'acme.test', 'boardno': '005', 'phoneadd': '', 'firmnumber': 'F1',
      'active': 1, 'updatedd': date '2026-03-10'}),
    ({'field1': 'C002', 'field2': 'BC1', 'field3': 'X2', 'moretext1': 'WHOLESALE', 'moretext2': 'Bob', 'moretext3': '', 'moretext4': 'Ray', 'moretext5': 'Bolt',
      'attention': '9 Elm Rd', 'note': 'Dover', 'mFdate': 'DE', 'instruct': '19901', 'code': 'bob@bolt.test', 'waddress': '3025550199',
      'ipaddress': '', 'uniqnumb': 'EQ', 'name': 'BOLT', 'fax': 'bolt.test', 'boardno': '002', 'phoneadd': '', 'firmnumber': 'F1',
      'active': 0, 'updatedd': date '2026-05-02'}),
    ({'field1': 'C003', 'field2': 'CC1', 'field3': 'X3', 'moretext1': 'RETAIL', 'moretext2': 'Cy', 'moretext3': 'D', 'moretext4': 'Moe', 'moretext5': 'Crane',
      'attention': '1 Pier St', 'note': 'Salem', 'mFdate': 'OR', 'instruct': '97301', 'code': 'cy@crane.test', 'waddress': '5035550123',
      'ipaddress': '', 'uniqnumb': 'EQ', 'name': 'CRANE', 'fax': 'crane.test', 'boardno': '005', 'phoneadd': '', 'firmnumber': 'F2',
      'active': 1, 'updatedd': date '2026-03-20'});
