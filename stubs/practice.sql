-- Stand-in: the practice database of a Dentrix PC, in PostgreSQL, with the
-- tables and columns the bridge's SQL names (char where Dentrix pads) and a
-- few sample rows. Loaded afresh by stubs/dentrix-pc.sh.
SET client_min_messages = warning;
DROP SCHEMA IF EXISTS admin CASCADE;
CREATE SCHEMA admin;

CREATE TABLE admin.v_practice (
    practice_name char(40),
    address char(80),
    phone char(20)
);

CREATE TABLE admin.v_providers (
    provider_id char(5) PRIMARY KEY,
    first_name char(20),
    last_name char(30)
);

CREATE TABLE admin.v_patients (
    patient_id integer NOT NULL,
    patient_guid char(30) NOT NULL,
    last_name char(30),
    first_name char(20),
    mi char(1),
    status integer NOT NULL,
    chart_num char(12),
    birth_date date,
    pri_provider_id char(5)
);

CREATE TABLE admin.v_clinical_notes (
    cnotes_id serial PRIMARY KEY,
    patient_guid char(30) NOT NULL,
    provider_id char(5),
    note_text varchar(4000),
    create_date_time_stamp timestamp(0) NOT NULL,
    entry_date_time_stamp timestamp(0)
);

CREATE TABLE admin.v_document_types (
    doctype_id serial PRIMARY KEY,
    doctype_desc char(40) NOT NULL
);

CREATE TABLE admin.v_document (
    docid serial PRIMARY KEY,
    doctype_id integer REFERENCES admin.v_document_types,
    descript char(40),
    docfmt integer NOT NULL,
    filename varchar(260),
    refdate date,
    note varchar(1000)
);

CREATE TABLE admin.v_docattach (
    docid integer NOT NULL REFERENCES admin.v_document,
    attachtotype integer NOT NULL,
    attachtoentityid integer NOT NULL
);

INSERT INTO admin.v_practice VALUES
    ('Harbor Street Dental', '12 Harbor Street, Portland, ME 04101', '207-555-0142');

INSERT INTO admin.v_providers VALUES
    ('DDS1', 'Maria', 'Okafor'),
    ('HYG1', 'Tom', 'Lindqvist');

-- Status 1 is active. Rowe has no primary provider; Ibsen is inactive.
INSERT INTO admin.v_patients VALUES
    (101, 'PAT-0101-ALVAREZ', 'Alvarez', 'Ann', 'B', 1, 'CH101', '1984-03-09', 'DDS1'),
    (102, 'PAT-0102-BRENNAN', 'Brennan', 'Carl', '', 1, 'CH102', NULL, 'HYG1'),
    (103, 'PAT-0103-IBSEN', 'Ibsen', 'Dora', 'E', 2, 'CH103', '1950-11-30', 'DDS1'),
    (104, 'PAT-0104-ROWE', 'Rowe', 'Finn', '', 1, 'CH104', '2001-07-21', NULL);

INSERT INTO admin.v_document_types (doctype_desc) VALUES ('X-Ray'), ('Insurance');
