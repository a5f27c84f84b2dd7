-- Schema of the exhibition database in its plainest working form (PostgreSQL host of the SQL Server stand-in).
-- Names are unquoted, so they match the T-SQL however it spells them; text columns are citext,
-- as SQL Server's default collation compares text without regard to case.

CREATE TABLE IF NOT EXISTS Dict (
  DctID serial PRIMARY KEY,
  DctType citext, DctName citext, DctCode citext, DctValue citext, DctSort int,
  DctOwnerID citext, DctRemarks citext, DctBigType citext, DctIfShow citext, DctCraeteTime timestamp
);
