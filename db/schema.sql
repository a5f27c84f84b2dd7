-- Schema of the exhibition database in its plainest working form (PostgreSQL host of the SQL Server stand-in).
-- Names are unquoted, so they match the T-SQL however it spells them; text columns are citext,
-- as SQL Server's default collation compares text without regard to case.

CREATE TABLE IF NOT EXISTS Dict (
  DctID serial PRIMARY KEY,
  DctType citext, DctName citext, DctCode citext, DctValue citext, DctSort int,
  DctOwnerID citext, DctRemarks citext, DctBigType citext, DctIfShow citext, DctCraeteTime timestamp
);

CREATE TABLE IF NOT EXISTS Activity (
  AtyID serial PRIMARY KEY,
  ExhID int, AtyTheme citext, AtyDate timestamp, AtyBTime citext, AtyETime citext,
  AtySource citext, AtySourceID int, AtyObj citext, AtyStatus citext
);
CREATE TABLE IF NOT EXISTS ActivityApply (
  AtaID serial PRIMARY KEY,
  AtyID int, AtaSource citext, AtaSourceID int, AtaStatus citext
);
CREATE TABLE IF NOT EXISTS Actor (
  AtrID serial PRIMARY KEY,
  AtrCode citext,
  AtrEmail citext,
  AtrGroup citext,
  AtrEName citext,
  AtrFiStatus citext,
  AtrLogName citext,
  AtrName citext,
  AtrPwd citext,
  AtrSName citext,
  BthCode citext,
  ComID int,
  Exhicode citext,
  ExhID int
);
CREATE TABLE IF NOT EXISTS ActorApply (
  AlyID serial PRIMARY KEY,
  AlyAddress citext,
  AlyComEName citext,
  AlyComName citext,
  AlyCountry citext,
  AlyCreateTime timestamp,
  AlyEmail citext,
  AlyFax citext,
  AlyPdtType citext,
  AlyPsnName citext,
  AlyTel citext,
  AlyWebUrl citext,
  AlyZipCode citext,
  ExhID int
);
CREATE TABLE IF NOT EXISTS AnswerAndQuestion (
  PasID int,
  QusID int,
  AnsID int,
  AaqResult citext
);
CREATE TABLE IF NOT EXISTS BodyProduct (
  BypRevid int,
  ComID int,
  ExhID int
);
CREATE TABLE IF NOT EXISTS Booth (
  BthID serial PRIMARY KEY,
  AtrID int,
  BthType citext,
  ExhID int,
  BthArea numeric,
  BthCardNum int
);
CREATE TABLE IF NOT EXISTS Catalog (
  ClgID serial PRIMARY KEY,
  ClgIntro citext,
  ClgPdtKey citext,
  ClgPdtType citext,
  ComID int,
  ExhID int
);
CREATE TABLE IF NOT EXISTS Company (
  ComID serial PRIMARY KEY,
  ComAddress citext,
  ComCount int,
  ComEAddress citext,
  ComEmail citext,
  ComFax citext,
  ComField1 citext,
  ComField2 citext,
  ComLevel citext,
  ComName citext,
  ComProperty citext,
  ComRemark citext,
  ComScope citext,
  ComSysState citext,
  ComTel1 citext,
  ComTrade citext,
  ComType citext,
  ComZipCode citext
);
CREATE TABLE IF NOT EXISTS CompanyJoinProject (
  ComID int,
  ExhID int
);
CREATE TABLE IF NOT EXISTS CompanySort (
  ComID int,
  TypID int
);
CREATE TABLE IF NOT EXISTS DataChangeHistory (
  DchID serial PRIMARY KEY,
  TskID int,
  DchSource citext,
  DchSourceID int,
  DchFieldDes citext,
  DchFieldName citext,
  DchBackSql citext,
  DchBeforeChange citext,
  DchAfterChange citext,
  DchIfEng int,
  DchCreateTime timestamp,
  DchCreatorID int,
  DchSysState citext,
  DchRemark citext,
  DchIfAudited int
);
CREATE TABLE IF NOT EXISTS DataFavoriteDetail (
  DfdSourceID int,
  DfvID int
);
CREATE TABLE IF NOT EXISTS EmailLinkClick (
  ElkID serial PRIMARY KEY,
  LrdID int
);
CREATE TABLE IF NOT EXISTS EmailUnSubscribe (
  EusEmail citext,
  LrdID int
);
CREATE TABLE IF NOT EXISTS Exhibition (
  ExhID serial PRIMARY KEY,
  ExhBTime timestamp,
  ExhCode citext,
  ExhETime timestamp,
  ExhInviteActorOjaID int,
  ExhMaxCurrentCard citext,
  exhName citext,
  ExhOwner citext,
  ExhParentID citext,
  ExhProject int,
  ExhServiceOjaID int,
  ExhSName citext
);
CREATE TABLE IF NOT EXISTS FileInfo (
  FilID serial PRIMARY KEY,
  FilName citext,
  FilPath citext,
  FilSource citext,
  FilSourceID int,
  FilSPath citext
);
CREATE TABLE IF NOT EXISTS InviteMessage (
  ImeID serial PRIMARY KEY,
  ExhID int,
  ImeComName citext,
  ImeCreateTime timestamp,
  ImeEmail citext,
  ImeGender citext,
  ImeLastSendTime timestamp,
  ImeName citext,
  ImeRemark citext,
  ImeSendCount int,
  ImeSender citext,
  ImeSource citext,
  ImeSourceID int,
  ImeTel citext
);
CREATE TABLE IF NOT EXISTS LinkRecord (
  LrdID serial PRIMARY KEY,
  TskID int,
  PsnID int,
  ComID int,
  ExhID int,
  PlkID int,
  LrdOwnerID int,
  TskType citext,
  LrdGrade citext,
  LrdCreator citext,
  LrdResult citext,
  LrdLinkState citext,
  LrdHistory citext,
  LrdReason citext,
  LrdPlanTime timestamp,
  LrdNextTime timestamp,
  LrdRecordpath citext,
  LrdTarget citext,
  LrdAnswer citext,
  LrdLastLinkTime timestamp,
  LrdLastLinkStfID int,
  LrdIfBack int,
  LrdTimes int,
  LrdSysState citext,
  LrdReplyTime timestamp,
  LrdRemark citext,
  LrdSource citext,
  AtrID int,
  LrdContent citext,
  LrdCreateTime timestamp,
  LrdIfNew citext,
  LrdName citext,
  LrdReply citext
);
CREATE TABLE IF NOT EXISTS MatchMakingInfo (
  MmiID serial PRIMARY KEY,
  MmiPersonID int,
  MmiInvitePersonID int,
  ExhID int,
  MmiBTime timestamp,
  MmiDuringMinute int,
  MmiInvitePerson citext,
  MmiReson citext,
  MmiContect citext,
  MmiCreateTime timestamp,
  MmiReply citext,
  MmiSysState citext,
  MmiInviteArea citext,
  MmiPreviewID int,
  ComID int,
  InviteComID int,
  MmiReason citext,
  MmiReBegionTime timestamp
);
CREATE TABLE IF NOT EXISTS MessageTask (
  TID serial PRIMARY KEY,
  Grade citext,
  SysState citext,
  charStatus citext,
  FailReason citext,
  BespeakTime timestamp,
  charPath citext,
  Mobile citext,
  content citext,
  CreateTime timestamp,
  SendTime timestamp,
  charSender citext,
  charSource citext,
  charSourceIP citext,
  ContactID int,
  charSysState citext,
  charRemark citext,
  intWayID int,
  intTimes int,
  dtPlanTime timestamp
);
CREATE TABLE IF NOT EXISTS ModalSql (
  MdsID int,
  MdsSql citext
);
CREATE TABLE IF NOT EXISTS MonitorRecord (
  LrdID int,
  MrdOperate citext,
  PsjID int,
  TskID int
);
CREATE TABLE IF NOT EXISTS ObjectActive (
  OjaID serial PRIMARY KEY,
  OjaName citext,
  OjaIntent citext,
  OjaLinkType citext,
  OjaTargetType citext,
  OjaMsgTemplate citext,
  OjaEmailTitle citext,
  OjaEmailTemplate citext,
  OjaMailSender citext,
  OjaFaxTemplate citext,
  QtrID int,
  ExhID int,
  OjaIfMixCall int,
  OjaRxEmail citext,
  OjaLevel citext,
  OjaCreatorType citext,
  OjaCreatorID int,
  OjaBDate timestamp,
  OjaEDate timestamp,
  OjaCreateTime timestamp,
  OjaRemark citext
);
CREATE TABLE IF NOT EXISTS ObjectSort (
  OjsID serial PRIMARY KEY,
  OjsSource citext,
  OjsSourceID int,
  SorID int,
  OjsCreatorID int,
  OjsCreateTime timestamp
);
CREATE TABLE IF NOT EXISTS OrderDetail (
  OddID serial PRIMARY KEY,
  ComID int,
  ExhID int,
  OddComName citext,
  OddName citext,
  OddNum int,
  OddSalePrice citext,
  OddSource citext,
  OddSourceID int,
  OddSysState citext,
  OddTotalPrice citext,
  OddTypName citext,
  OddWorkBDate timestamp,
  OddWorkEDate timestamp
);
CREATE TABLE IF NOT EXISTS Person (
  PsnID serial PRIMARY KEY,
  PsnName citext,
  PsnFirstEName citext,
  PsnLastEName citext,
  PsnSurName citext,
  PsnLastName citext,
  PsnGender citext,
  PsnComName citext,
  PsnComEName citext,
  PsnTrade citext,
  PsnLevel citext,
  PsnType citext,
  PsnCountryCode citext,
  PsnCityCode citext,
  PsnContinent citext,
  PsnCountry citext,
  PsnArea citext,
  PsnProvince citext,
  PsnCity citext,
  PsnDistrict citext,
  PsnWebUrl citext,
  PsnEmail citext,
  PsnEmail1 citext,
  PsnAddress citext,
  PsnEAddress citext,
  PsnEaddress2 citext,
  PsnEaddress3 citext,
  PsnEaddress4 citext,
  PsnMobile citext,
  PsnMobile1 citext,
  PsnTel citext,
  PsnTel1 citext,
  PsnTel2 citext,
  PsnQQ citext,
  PsnMsn citext,
  PsnFax citext,
  PsnFax1 citext,
  PsnFax2 citext,
  PsnOtherLinkInfo citext,
  PsnZipCode citext,
  PsnRank citext,
  PsnERank citext,
  PsnDept citext,
  PsnEDept citext,
  PsnUnifyRank citext,
  PsnUnifyDept citext,
  PsnIDCard citext,
  PsnRemark citext,
  PsnExtField1 citext,
  PsnExtField2 citext,
  CreatorID int,
  ModifierID int,
  DeleterID int,
  PsnQuality citext,
  PsnExhIDs citext,
  PsnVisibility citext,
  PsnComTradeKey1 citext,
  PsnComTradeKey2 citext,
  PsnComNameKey citext,
  PsnComCityKey citext,
  PsnComModelKey citext,
  PsnSysState citext,
  PsnCreateTime timestamp,
  PsnIfTreatKey int,
  PsnIfTreatCom int,
  PsnIfTelChk int,
  PsnIfFaxChk int,
  PsnIfMailChk int,
  PsnIfMobChk int,
  PsnIfAddChk int,
  PsnIsAutoFax int,
  PsnVoucherID int,
  PsnLoginName citext,
  PsnLoginPwd citext,
  ComID int,
  PsnLagCode citext,
  PsnIfNameCheck int,
  PsnIfComCheck int,
  PsnModifyTime timestamp,
  PsnCredits int,
  PsnBBSID int,
  PsnIfFirst citext,
  PsnSyncID int,
  PsnTreatKey citext,
  PsnTreatRepeat citext,
  PsnTreatUnit citext
);
CREATE TABLE IF NOT EXISTS PersonAnswers (
  ExhID int,
  PasID int,
  PasSource citext,
  PasTime timestamp,
  PsnID int,
  QsnID int
);
CREATE TABLE IF NOT EXISTS PersonJoin (
  PsjID serial PRIMARY KEY,
  PsnID int,
  PsjName citext,
  PsjFirstEName citext,
  PsjLastEName citext,
  PsjGender citext,
  PsjComName citext,
  PsjComEName citext,
  PsjTrade citext,
  PsjLevel citext,
  PsjType citext,
  PsjCountryCode citext,
  PsjCityCode citext,
  PsjContinent citext,
  PsjCountry citext,
  PsjArea citext,
  PsjProvince citext,
  PsjCity citext,
  PsjDistrict citext,
  PsjWebUrl citext,
  PsjEmail citext,
  PsjEmail1 citext,
  PsjAddress citext,
  PsjEAddress citext,
  PsjEAddress2 citext,
  PsjEAddress3 citext,
  PsjEAddress4 citext,
  PsjFlag citext,
  PsjMobile citext,
  PsjMobile1 citext,
  PsjTel citext,
  PsjTel1 citext,
  PsjTel2 citext,
  PsjFax citext,
  PsjFax1 citext,
  PsjFax2 citext,
  PsjJoinType citext,
  PsjZipCode citext,
  PsjRank citext,
  PsjERank citext,
  PsjDept citext,
  PsjEDept citext,
  PsjUnifyRank citext,
  PsjUnifyDept citext,
  PsjIDCard citext,
  PsjRemark citext,
  PsjExtField1 citext,
  PsjExtField2 citext,
  CreatorID int,
  ModifierID int,
  DeleterID int,
  PsjGroup citext,
  PsjQuality citext,
  PsjSource citext,
  PsjPreExhID int,
  PsjRestDay int,
  PsjRestTime float8,
  PsjVisibility citext,
  PsjVisitorCard citext,
  PsjAnswer citext,
  PsjComTradeKey1 citext,
  PsjComTradeKey2 citext,
  PsjComNameKey citext,
  PsjComCityKey citext,
  PsjComModelKey citext,
  PsjSysState citext,
  PsjCreateTime timestamp,
  PsjIfTreatKey int,
  PsjIfTreatRepeat int,
  PsjIfTreatCom int,
  PsjVoucherID citext,
  PsjVoucherType citext,
  ComID int,
  AtrID int,
  ActorCode citext,
  PsjAdress citext,
  PsjInviteCode citext,
  PsjMsn citext,
  PsjOtherLinkInfo citext,
  PsjQQ citext
);
CREATE TABLE IF NOT EXISTS PersonJoinProject (
  PjpID serial PRIMARY KEY,
  PsnID int,
  ExhID int,
  EpjID int,
  PjpYear int,
  PjpType int,
  PjpCreateTime timestamp
);
CREATE TABLE IF NOT EXISTS PersonLink (
  PlkID serial PRIMARY KEY,
  PsnID int,
  OjaID int,
  PlkOwnerID int,
  PlkIfReach int,
  PlkIfConnected int,
  PlkIntent int,
  PlkIfConfirm int,
  PlkReply citext,
  PlkAnswer citext,
  PlkSysstate citext,
  PlkCreatorID int,
  PlkCreateTime timestamp,
  PlkLabel citext,
  ComID int,
  PlkCreator citext,
  PlkPlanTime timestamp,
  PlkLinkState int
);
CREATE TABLE IF NOT EXISTS PotentialVisitor (
  PtvID serial PRIMARY KEY,
  ExhID int,
  PsnID int,
  PtvCreatorID int,
  PtvCreateTime timestamp,
  PtvOwnerID int,
  PtvSysState citext,
  PtvVisitorCard citext,
  PtvIfScence int
);
CREATE TABLE IF NOT EXISTS PrintInviteInfo (
  PioID serial PRIMARY KEY,
  PioAddress citext,
  PioComName citext,
  PioCount int,
  PioRecipient citext,
  PioRemark citext,
  PioSource citext,
  PioSourceID int,
  PioTel citext,
  PioZipCode citext
);
CREATE TABLE IF NOT EXISTS Product (
  ID serial PRIMARY KEY,
  ComID int, ExhID int, TypID int, PdtName citext, PdtIntro citext, PdtIfWeb int, PdtIfrec int, PdtCreateTime timestamp
);
CREATE TABLE IF NOT EXISTS Questionnaires (
  ExhID int,
  QsnID int,
  QsnName citext
);
CREATE TABLE IF NOT EXISTS RepeatSet (
  RpsFieldName citext,
  RpsPercent citext,
  RpsType citext
);
CREATE TABLE IF NOT EXISTS Schedule (
  SchID serial PRIMARY KEY,
  SchPsnID int,
  SchTitle citext,
  SchContent citext,
  SchCatagory citext,
  SchLinkType citext,
  SchStatus citext,
  SchBeginTime timestamp,
  SchEndTime timestamp,
  SchLinkMan citext,
  SchLinkTool citext,
  SchCompanyName citext,
  SchChkDay int,
  SchLevel citext,
  SchSendContent citext
);
CREATE TABLE IF NOT EXISTS SearchTable (
  SrtID serial PRIMARY KEY,
  SrtSource citext,
  SrtSourceID int,
  SrtUserID int,
  SrtUserType citext
);
CREATE TABLE IF NOT EXISTS ServiceJoin (
  SrjID serial PRIMARY KEY,
  ComID int,
  ExhID int,
  SrjIfShow citext,
  SrjIntro citext,
  SrjName citext,
  SrjSalePrice citext,
  SrjScale citext,
  SrjSysState citext,
  SrjTotalNum int,
  SrjUnit citext,
  SrmID citext,
  TypID int
);
CREATE TABLE IF NOT EXISTS Setting (
  ExhID int,
  SetKey citext,
  SetType citext,
  SetValue citext
);
CREATE TABLE IF NOT EXISTS Sort (
  SorID serial PRIMARY KEY,
  StpID int, SorName citext
);
CREATE TABLE IF NOT EXISTS SortType (
  StpID serial PRIMARY KEY,
  StpName citext, StpType citext, StpIfMulti int, StpIfPublic int, StpOwnerID int
);
CREATE TABLE IF NOT EXISTS SpotArrival (
  SalID serial PRIMARY KEY,
  SalVisitorCard citext,
  SalPosition citext,
  PsnExhIDs citext
);
CREATE TABLE IF NOT EXISTS Stuff (
  StfID serial PRIMARY KEY,
  StfName citext,
  StfFullName citext,
  stftype citext
);
CREATE TABLE IF NOT EXISTS SystemRight (
  strid serial PRIMARY KEY,
  StrCode citext
);
CREATE TABLE IF NOT EXISTS SystemRightAssign (
  SraTargetID int,
  strid int
);
CREATE TABLE IF NOT EXISTS Task (
  TskID serial PRIMARY KEY,
  TskName citext,
  TskTitle citext,
  TskType citext,
  TskTempPath citext,
  TskCreatorID int,
  TskCreateTime timestamp,
  TskModifierID int,
  TskModifyTime timestamp,
  TskBDate timestamp,
  TskGrade citext,
  TskStuffs citext,
  QtrID int,
  TskIfShare boolean,
  TskSource citext,
  TskSysState citext,
  TskRemark citext,
  ExhID int,
  TskWizardFile citext,
  OjaID int,
  TskFlag citext,
  TskIfAllowSkip citext,
  TskMailSender citext,
  TskRxMail citext,
  TskCount int
);
CREATE TABLE IF NOT EXISTS TelHistory (
  ThyID serial PRIMARY KEY,
  PsnID int,
  LrdID int,
  ThyLinkNum citext,
  ThyResult citext,
  ThyReason citext,
  ThyLinkTime timestamp,
  StfName citext
);
CREATE TABLE IF NOT EXISTS Ticket (
  TktID serial PRIMARY KEY,
  AtrID int,
  ExhID int,
  TktComName citext,
  TktCreateTime timestamp,
  TktName citext,
  TktRank citext,
  TktSysState citext,
  TktType citext
);
CREATE TABLE IF NOT EXISTS TypeInfo (
  TypID serial PRIMARY KEY,
  ExhID int,
  TypGrandParentID int,
  TypName citext,
  TypParentID int,
  TypSysState citext,
  TypType citext
);
CREATE TABLE IF NOT EXISTS UnifyDict (
  UfdDept citext,
  UfdKey citext,
  UfdRank citext,
  UfdUnifyRank citext,
  UfdUnifyDept citext
);
CREATE TABLE IF NOT EXISTS UserDataBox (
  UdbID serial PRIMARY KEY,
  PsnID int,
  UdbSource citext,
  UdbSourceID int,
  UdbUserID int,
  UdbUserType citext
);
CREATE TABLE IF NOT EXISTS ZipTel (
  ZptID serial PRIMARY KEY,
  ZptArea citext,
  ZptCity citext,
  ZptCityCode citext,
  ZptProvince citext,
  ZptZipCode citext
);

-- the mail queue of the other database FaxInfo (FaxInfo.dbo.MailTask), read by the sending service
-- outside this project; entity TMailTask maps it as MailTask, which reaches the same table
CREATE TABLE IF NOT EXISTS faxinfo.MailTask (
  TaskID serial PRIMARY KEY,
  TargetName citext, TargetMail citext, Subject citext, Content text, AnnexFile citext, CreatorID int,
  CreatorName citext, CreateTime timestamp, SysState citext, EmailType citext, EmailLevel int, FailReason citext,
  SendTime timestamp, SourceEmail citext, SendSource citext, SendSourceIP citext, ContactID int, Remark citext,
  SendTimes int, SenderName citext, ReceiveMail citext, MtkUsableSource citext
);
CREATE OR REPLACE VIEW MailTask AS SELECT * FROM faxinfo.MailTask;
-- the fax queue of the FaxInfo database, read by the sending service outside this project
CREATE TABLE IF NOT EXISTS faxinfo.FaxTask (
  TaskID serial PRIMARY KEY,
  TargetName citext, TargetFax citext, FaxFile citext, LocalCode citext, StatusFile citext, SysState citext,
  CreatorID int, CreatorName citext, CreateTime timestamp, ContactID int, SendSource citext
);
-- the mailboxes the sending service sends from (TSourceEmail)
CREATE TABLE IF NOT EXISTS SourceEmail (MailID citext PRIMARY KEY, SysState citext);
-- the operation log (TOperationLog)
CREATE TABLE IF NOT EXISTS OperationLog (
  OplID serial PRIMARY KEY, OplType citext, OplDescription citext, OplSql text, OplUserID int, OplCreateTime timestamp
);
-- a person's photo and business card (TPersonExtend)
CREATE TABLE IF NOT EXISTS PersonExtend (PsnID int PRIMARY KEY, PedPhotoUrl citext, PedCardUrl citext, PedCreateTime timestamp);
-- exhibitors' notices for the organiser (AlleVio.Models.Message)
CREATE TABLE IF NOT EXISTS Message (
  MsgID serial PRIMARY KEY, ExhID int, AtrID int, MsgContent citext, MsgType citext, MsgSysState citext, MsgCreateTime timestamp
);
