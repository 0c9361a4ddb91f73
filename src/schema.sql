-- Tables of the RCRA plug-in, in their plainest form (PostgreSQL).
create table SYS_NODE_LOG (
    SYS_NODE_LOG_ID int primary key,
    NODE_OPERATION_LOG_ID int,
    EPA_TRANSITION_ID text,
    SUBMITTED_FILE_NAME text,
    STATUS text,
    EPA_SUBMISSION_DTTM timestamp,
    ERROR_FILE bytea,
    CREATED_DTTM timestamp,
    CREATED_BY text,
    UPDATED_DTTM timestamp,
    UPDATED_BY text
);

create table EX_RCRA_SUB_DTL (
    SUB_DTL_ID int primary key,
    SUB_FILE_NAME text,
    SUB_FILE text,
    SUB_FILE_SIZE int,
    EPA_TRANSITION_ID text,
    SUB_START_DATE timestamp,
    SUB_END_DATE timestamp,
    SUB_STATUS_CD text,
    SUB_ERROR_FILE text,
    RCRA_FLAG text,
    CREATED_DTTM timestamp,
    CREATED_BY text,
    UPDATED_DTTM timestamp,
    UPDATED_BY text
);

create table EX_RCRA_DATA (
    SUBMISSION_ID int primary key,
    HandlerID text,
    L_CountyName text,
    RCRA_FLAG text,
    Transition_ID text
);

create table GEN_COUNTY (
    EPA_FIPS_code text,
    NAME text,
    STATE text
);

create table SYS_IDENTITY_CODE (
    CODE_ID int primary key,
    CODE_NAME text,
    CODE_TABLE text,
    CUR_NUMBER int
);

insert into SYS_IDENTITY_CODE values
    (1, 'Node log', 'SYS_NODE_LOG', 0),
    (2, 'Submission detail', 'EX_RCRA_SUB_DTL', 0);
