-- Schema of the back office tables that the library reads.
CREATE TABLE r_user_firm (
    arno            VARCHAR2(20),
    financial_year  VARCHAR2(10),
    firm_number     VARCHAR2(10)
);

CREATE TABLE client (
    firm_number  VARCHAR2(10),
    clientcode   VARCHAR2(20),
    clientname   VARCHAR2(100),
    bill_curtype VARCHAR2(10)
);

CREATE VIEW client_vw AS SELECT firm_number, clientcode, clientname, bill_curtype FROM client;

CREATE TABLE EXCH_CTRL_TABLE (
    FIRMNUMBER   VARCHAR2(10),
    EXCHANGECODE VARCHAR2(10)
);

CREATE TABLE EXCHANGE_MARKETRATE (
    FIRMNUMBER          VARCHAR2(10),
    EXCHANGESEGMENT     VARCHAR2(10),
    MARKETDATE          DATE,
    REASONCODE          VARCHAR2(20),
    RECORDTYPE          NUMBER(2),
    EFFECTIVEDATE       DATE,
    LEDGERCLOSINGSTATUS VARCHAR2(10),
    RATETYPE            NUMBER(2),
    RATE                NUMBER(15,4)
);

CREATE TABLE PROCESS_LOG (
    FIRMNUMBER       VARCHAR2(10),
    EXCHANGEID       VARCHAR2(10),
    PROCESSDATE      DATE,
    PROCESSCODE      NUMBER(5),
    PROCESSBY        VARCHAR2(20),
    PROCESSPARAMETER VARCHAR2(50)
);

CREATE TABLE DATA_SESSION (
    SESSIONID    NUMBER(10),
    BUSINESSDATE DATE
);

CREATE TABLE HR_INITIAL_MASTER (
    EMPLOYEECODE VARCHAR2(20),
    INITIAL      VARCHAR2(10),
    FNAME        VARCHAR2(50),
    MNAME        VARCHAR2(50),
    LNAME        VARCHAR2(50)
);

CREATE TABLE EXCH_SCRIPTRATE (
    FIRMNUMBER       VARCHAR2(10),
    FIRMEXCHANGE     VARCHAR2(10),
    EXCHANGECODE     VARCHAR2(10),
    SCRIPCODE        VARCHAR2(20),
    CONTRACTPWSUFFIX VARCHAR2(20),
    FROMDATE         DATE,
    TODATE           DATE,
    MDATE            DATE
);

CREATE TABLE EXCH_USTKXCHGTRATE (
    FIRMNUMBER           VARCHAR2(10),
    EXCHANGECODE         VARCHAR2(10),
    SCRIPCODE            VARCHAR2(20),
    CONTRACTPWSUFFIX     VARCHAR2(20),
    MDATE                DATE,
    SPOT_CLOSING_PRICE   NUMBER(15,4),
    COMPLETION_XXXX      NUMBER(1),
    CAPTURED_ESCROW_FLAG NUMBER(1),
    CAPTURED_SOD_FLAG    VARCHAR2(1),
    CAPTURED_EOD_FLAG    VARCHAR2(1)
);

CREATE TABLE EXCH_UFCSTMST (
    FIRMNUMBER     VARCHAR2(10),
    SCRIPCODE      VARCHAR2(20),
    CONTROLFLAG    VARCHAR2(10),
    INSTRUMENTCODE VARCHAR2(20)
);

CREATE TABLE ledger (
    firm_number  VARCHAR2(10),
    clientcode   VARCHAR2(20),
    exchangecode VARCHAR2(10),
    voucherdate  DATE,
    narration    VARCHAR2(200),
    debit        NUMBER(15,2),
    credit       NUMBER(15,2)
);

CREATE TABLE settlement_master (
    tcphrasecode VARCHAR2(20),
    ttsementtype VARCHAR2(10),
    settingno    NUMBER(10),
    startdate    DATE,
    enddate      DATE
);

CREATE TABLE trade (
    firm_number  VARCHAR2(10),
    clientcode   VARCHAR2(20),
    exchangecode VARCHAR2(10),
    booktype     VARCHAR2(10),
    tcphrasecode VARCHAR2(20),
    product      VARCHAR2(10),
    tradedate    DATE,
    scripcode    VARCHAR2(20),
    buysell      VARCHAR2(1),
    quantity     NUMBER(15),
    rate         NUMBER(15,4)
);

CREATE TABLE scrip_master (
    scripcode    VARCHAR2(20),
    marginrate   NUMBER(7,2),
    approved     NUMBER(1),
    illiquiddate DATE
);
