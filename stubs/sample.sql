-- Sample data for trying the tasks: three unsent handler records (the sequence-service stand-in
-- in stubs/handlers knows the first two) and their counties.
insert into GEN_COUNTY values ('001', 'Accomack', 'VA'), ('003', 'Albemarle', 'VA');
insert into EX_RCRA_DATA values
    (1, 'VAD000000001', 'Accomack', '0', null),
    (2, 'VAD000000002', 'Albemarle', '0', null),
    (3, 'VAD000000009', 'Albemarle', '0', null);
