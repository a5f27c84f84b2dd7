-- The stored procedures that the project calls, as PostgreSQL functions reached by the same EXEC
-- (the stand-in turns "exec p a, b, @v output" into "select * from p(a, b)" and sets @v from its row).
-- Their rules are not in the project; they are worked out from the callers.

-- the current (highest given) visitor card number of an exhibition, by its code or id
CREATE OR REPLACE FUNCTION GetCurrentCard(exhicode text) RETURNS text LANGUAGE sql AS $$
  SELECT j.PsjVisitorCard::text FROM PersonJoin j JOIN Exhibition e ON e.ExhID = j.PsjPreExhID
  WHERE (e.ExhCode = exhicode OR e.ExhID::text = exhicode) AND j.PsjVisitorCard::text ~ '^[0-9]+$'
  ORDER BY j.PsjVisitorCard::text::numeric DESC LIMIT 1 $$;

-- the next visitor card number of an exhibition: Exhibition.ExhMaxCurrentCard is the next unused number
-- (kept at its width); where it is not set, one past the highest card given. It moves on by one.
CREATE OR REPLACE FUNCTION Spm_GetNextVisCard(p_exhid text, cardtype text, prefix text, remark text) RETURNS varchar
LANGUAGE plpgsql AS $$
DECLARE cur text; card bigint;
BEGIN
  SELECT ExhMaxCurrentCard INTO cur FROM Exhibition WHERE ExhID = p_exhid::int FOR UPDATE;
  IF cur IS NULL OR cur !~ '^[0-9]+$' THEN
    SELECT coalesce(max(PsjVisitorCard::bigint), 0) + 1 INTO card FROM PersonJoin
    WHERE PsjPreExhID = p_exhid::int AND PsjVisitorCard::text ~ '^[0-9]+$';
    cur := card::text;
  END IF;
  card := cur::bigint;
  UPDATE Exhibition SET ExhMaxCurrentCard = lpad((card + 1)::text, length(cur), '0') WHERE ExhID = p_exhid::int;
  RETURN cur;
END $$;

-- the duplicate score of one person against the given contact data: the weight of each field that matches
CREATE OR REPLACE FUNCTION person_repeat_score(p Person, comname text, comename text, address text, zipcode text,
  tels text[], faxes text[], mobiles text[], emails text[],
  wcom int, wtel int, wemail int, wfax int, wmobile int, waddress int, wzip int) RETURNS int LANGUAGE sql AS $$
  SELECT (CASE WHEN coalesce(comname, '') <> '' AND p.PsnComName = comname OR coalesce(comename, '') <> '' AND p.PsnComEName = comename THEN wcom ELSE 0 END)
       + (CASE WHEN ARRAY[p.PsnTel1, p.PsnTel2]::text[] && tels THEN wtel ELSE 0 END)
       + (CASE WHEN ARRAY[lower(p.PsnEmail), lower(p.PsnEmail1)]::text[] && emails THEN wemail ELSE 0 END)
       + (CASE WHEN ARRAY[p.PsnFax1, p.PsnFax2]::text[] && faxes THEN wfax ELSE 0 END)
       + (CASE WHEN ARRAY[p.PsnMobile, p.PsnMobile1]::text[] && mobiles THEN wmobile ELSE 0 END)
       + (CASE WHEN coalesce(address, '') <> '' AND p.PsnAddress = address THEN waddress ELSE 0 END)
       + (CASE WHEN coalesce(zipcode, '') <> '' AND p.PsnZipCode = zipcode THEN wzip ELSE 0 END) $$;

-- finds the person that the given contact data duplicates: one of the same name (Chinese, or English first and
-- last) whose matching fields weigh at least rate; with useverify = 1 the same e-mail (vemail) or mobile (vmobile)
-- weighs in whatever the name. Returns that PsnID (the best score, then the oldest), else 0.
CREATE OR REPLACE FUNCTION find_repeat_person(name text, fename text, lename text, comname text, comename text,
  address text, zipcode text, tels text[], faxes text[], mobiles text[], emails text[], personid int, rate int,
  wcom int, wtel int, wemail int, wfax int, wmobile int, waddress int, wzip int, wvemail int, wvmobile int, useverify int)
RETURNS int LANGUAGE sql AS $$
  SELECT coalesce((
    SELECT p.PsnID FROM Person p,
      LATERAL (SELECT (coalesce(name, '') <> '' AND p.PsnName = name
                       OR coalesce(fename, '') <> '' AND p.PsnFirstEName = fename AND p.PsnLastEName = lename) AS samename) n,
      LATERAL (SELECT CASE WHEN n.samename THEN person_repeat_score(p, comname, comename, address, zipcode, tels, faxes,
                          mobiles, emails, wcom, wtel, wemail, wfax, wmobile, waddress, wzip) ELSE 0 END
                    + CASE WHEN useverify = 1 AND ARRAY[lower(p.PsnEmail), lower(p.PsnEmail1)]::text[] && emails THEN wvemail ELSE 0 END
                    + CASE WHEN useverify = 1 AND ARRAY[p.PsnMobile, p.PsnMobile1]::text[] && mobiles THEN wvmobile ELSE 0 END AS score) s
    WHERE p.PsnID <> personid AND coalesce(p.PsnSysState, '') NOT IN ('删除', '失效') AND s.score >= rate AND s.score > 0
    ORDER BY s.score DESC, p.PsnID LIMIT 1), 0) $$;

CREATE OR REPLACE FUNCTION nonblank(VARIADIC v text[]) RETURNS text[] LANGUAGE sql IMMUTABLE AS
  $$ SELECT coalesce(array_agg(lower(x)), '{}') FROM unnest(v) x WHERE coalesce(x, '') <> '' $$;

-- duplicate check of one person (TPerson.FindRepeat): the duplicate's PsnID as output, or 0
CREATE OR REPLACE FUNCTION sp_Person_FindRepeat(name text, fename text, lename text, comname text, comename text,
  citykey text, namekey text, tradekey1 text, tradekey2 text, address text, eaddress text, zipcode text,
  tel1 text, tel2 text, fax1 text, fax2 text, mobile text, mobile1 text, email text, email1 text,
  personid int, rate int, wcom int, wtel int, wemail int, wfax int, wmobile int, waddress int, wzip int,
  wvemail int, wvmobile int, inttype int, useverify int, OUT PsnID int) LANGUAGE sql AS $$
  SELECT find_repeat_person(name, fename, lename, comname, comename, address, zipcode, nonblank(tel1, tel2),
    nonblank(fax1, fax2), nonblank(mobile, mobile1), nonblank(email, email1), personid, rate,
    wcom, wtel, wemail, wfax, wmobile, waddress, wzip, wvemail, wvmobile, useverify) $$;

-- duplicate check of one registration (TPersonJoin.TreatRepeat): a registration that duplicates a person is
-- joined to that person and becomes 正常; with fillinfo = 1 the person's empty contact fields take the
-- registration's. The registration is marked as checked (PsjIfTreatRepeat = 1) either way.
CREATE OR REPLACE FUNCTION sp_PersonJoin_TreatOne(name text, fename text, lename text, comname text, comename text,
  citykey text, namekey text, tradekey1 text, tradekey2 text, address text, eaddress text, zipcode text,
  tel1 text, tel2 text, email1 text, fax1 text, fax2 text, mobile1 text, email text, mobile text,
  p_exhid int, p_psjid int, rate int, wcom int, wtel int, wemail int, wfax int, wmobile int, waddress int, wzip int,
  wvemail int, wvmobile int, inttype int, useverify int, fillinfo int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE dup int;
BEGIN
  dup := find_repeat_person(name, fename, lename, comname, comename, address, zipcode, nonblank(tel1, tel2),
    nonblank(fax1, fax2), nonblank(mobile, mobile1), nonblank(email, email1), 0, rate,
    wcom, wtel, wemail, wfax, wmobile, waddress, wzip, wvemail, wvmobile, useverify);
  IF dup > 0 THEN
    UPDATE PersonJoin SET PsnID = dup, PsjSysState = '正常', PsjIfTreatRepeat = 1 WHERE PsjID = p_psjid;
    IF fillinfo = 1 THEN
      UPDATE Person SET PsnTel1 = coalesce(nullif(PsnTel1, ''), tel1), PsnFax1 = coalesce(nullif(PsnFax1, ''), fax1),
        PsnMobile = coalesce(nullif(PsnMobile, ''), mobile), PsnEmail = coalesce(nullif(PsnEmail, ''), email),
        PsnAddress = coalesce(nullif(PsnAddress, ''), address), PsnZipCode = coalesce(nullif(PsnZipCode, ''), zipcode)
      WHERE Person.PsnID = dup;
    END IF;
  ELSE
    UPDATE PersonJoin SET PsjIfTreatRepeat = 1 WHERE PsjID = p_psjid;
  END IF;
END $$;

-- removes a task's duplicate contact records (the same person twice in one task; the first record stays)
-- and returns how many went
CREATE OR REPLACE FUNCTION Sp_DelRepateRecord(taskid int) RETURNS TABLE (DelCount int) LANGUAGE plpgsql AS $$
DECLARE n int;
BEGIN
  DELETE FROM LinkRecord l WHERE l.TskID = taskid
    AND EXISTS (SELECT 1 FROM LinkRecord o WHERE o.TskID = l.TskID AND o.PsnID = l.PsnID AND o.LrdID < l.LrdID);
  GET DIAGNOSTICS n = ROW_COUNT;
  RETURN QUERY SELECT n;
END $$;

-- before a visitor is deleted, the appointments booked with him as the invited person are handed to the person
-- that stays (the second argument; the same person where nothing was merged) and booked again, so that their
-- receiver is still found
CREATE OR REPLACE FUNCTION ComeBackVisitor(oldpsnid int, newpsnid int) RETURNS int LANGUAGE plpgsql AS $$
DECLARE n int;
BEGIN
  UPDATE MatchMakingInfo SET MmiInvitePersonID = newpsnid, MmiSysState = '正常'
  WHERE MmiInvitePersonID = oldpsnid AND coalesce(MmiSysState, '') <> '正常';
  GET DIAGNOSTICS n = ROW_COUNT;
  RETURN n;
END $$;

-- company name -> 'city|name|trade1|trade2|model' keys: the city is the first ZipTel city the name holds, the
-- model its legal form, the trades the first two trade words it holds; the name key is what remains
CREATE OR REPLACE FUNCTION spgetit(charunit text, charcity text, INOUT rvalue text) LANGUAGE plpgsql AS $$
DECLARE rest text := coalesce(charunit, ''); city text := coalesce(charcity, ''); model text := ''; trades text[] := '{}'; w text;
BEGIN
  IF city = '' THEN
    SELECT ZptCity INTO city FROM ZipTel WHERE coalesce(ZptCity, '') <> '' AND strpos(rest, ZptCity) > 0
    ORDER BY strpos(rest, ZptCity), length(ZptCity) DESC LIMIT 1;
    city := coalesce(city, '');
  END IF;
  IF city <> '' THEN rest := replace(rest, city, ''); END IF;
  FOREACH w IN ARRAY ARRAY['股份有限公司', '有限责任公司', '有限公司', '集团公司', '公司', '研究所', '研究院', '集团', '厂',
                           'Co.,Ltd.', 'Co., Ltd.', 'Co.,Ltd', 'Ltd.', 'Ltd', 'Inc.', 'Corp.'] LOOP
    IF model = '' AND right(rest, length(w)) = w THEN model := w; rest := left(rest, length(rest) - length(w)); END IF;
  END LOOP;
  FOREACH w IN ARRAY ARRAY['科技', '电子', '信息', '技术', '贸易', '实业', '网络', '软件', '通信', '机械', '设备', '电器',
                           '化工', '医药', '生物', '能源', '材料', '制造', '工程', '咨询', '投资', '物流', '文化', '传媒'] LOOP
    IF strpos(rest, w) > 0 AND cardinality(trades) < 2 THEN trades := trades || w; rest := replace(rest, w, ''); END IF;
  END LOOP;
  rvalue := city || '|' || trim(rest) || '|' || coalesce(trades[1], '') || '|' || coalesce(trades[2], '') || '|' || model;
END $$;
