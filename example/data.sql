-- A small data set for the README's sessions: owners 1 and 2, shows dated from NOW().
INSERT INTO rooms(id,owner,shortname,name,postaladdress,capacity) VALUES
 (1,1,'GS','Grande salle','1 rue du Théâtre 75001 Paris',120),
 (2,1,'PS','Petite salle','1 rue du Théâtre 75001 Paris',40),
 (3,2,'CAV','La Cave','8 quai des Arts 69001 Lyon',60);
INSERT INTO shows(id,owner,dt,showname,room,prices,tva,peoples,status,internalid,normalshowprice,dauteur,frais,astpcnv) VALUES
 (1,1,DATE_FORMAT(NOW() + INTERVAL 2 HOUR,'%Y-%m-%d %H:00:00'),'Le Misanthrope',1,'Plein:20:0:0:0:4294967295;Réduit:15:0:0:0:4294967295;Repas:12:1:1:0:4294967295;Boisson:5:2:1:0:4294967295','5.5;20','1:2:118:Comédien:0;2:6:100:Régisseur:0','cachet','OBJ-001',20,10,50,3.5),
 (2,1,DATE_FORMAT(NOW() + INTERVAL 1 DAY,'%Y-%m-%d 20:30:00'),'Tartuffe',2,'Plein:18:0:0:0:4294967295;Enfant:10:0:0:0:4294967295','5.5;20','1:2:118:Comédien:0','','OBJ-002',18,0,0,0),
 (3,1,DATE_FORMAT(NOW() - INTERVAL 2 DAY,'%Y-%m-%d 20:30:00'),'Britannicus',1,'Plein:20:0:0:0:4294967295','5.5','','','OBJ-003',20,0,0,0),
 (4,2,DATE_FORMAT(NOW() + INTERVAL 3 HOUR,'%Y-%m-%d %H:00:00'),'Cyrano',3,'Plein:25:0:0:0:4294967295','5.5','','','OBJ-004',25,0,0,0);
INSERT INTO users(id,owner,email,firstname,lastname,phone,status) VALUES
 (1,1,'alice@paradise.example','Alice','Martin','0601020304','admin'),
 (2,1,'bob@paradise.example','Bob','Durand','0605060708','scan'),
 (3,2,'carla@paradise.example','Carla','Petit','0611121314','admin');
INSERT INTO reserves(id,owner,showid,date,firstname,lastname,email,phone,types,printed,scanned,refunded,origin,tpayd) VALUES
 (1,1,1,NOW(),'Jean','Dupont','jean@mail.example','0600000001','0;0;1','1;1;1','','','guichet','55$1$1$0'),
 (2,1,1,NOW(),'Marie','Curie','marie@mail.example','0600000002','0;2;3','1;1;1','','1;0;0','guichet','37$2$1$0'),
 (3,1,1,NOW(),'Paul','Valéry','paul@mail.example','0600000003','1','1','2$01/01/2026 20:00:00','','guichet','15$1$1$0'),
 (4,1,1,NOW(),'Pia','Rtner','pia@mail.example','','0;0','1;1','','','partenaire (TREF=12345678)','40$2$1$0'),
 (5,1,1,NOW(),'Léo','Nonimprimé','leo@mail.example','','0','0','','','guichet',''),
 (6,1,2,NOW(),'Anne','Sully','anne@mail.example','','0;1','1;1','','','web','28$2$1$0'),
 (7,2,4,NOW(),'Luc','Besson','luc@mail.example','','0','1','','','guichet','25$3$1$0');
INSERT INTO pms(id,owner,title,fixedvalue) VALUES (1,1,'Espèces',0),(2,1,'Carte bancaire',0),(3,2,'Chèque',0);
INSERT INTO sc(owner,dt,amount,reason) VALUES (1,NOW(),100,'fond de caisse');
INSERT INTO journaux(id,owner,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason) VALUES
 (1,1,NOW() - INTERVAL 1 HOUR,52.13,5.5,2.87,55.00,'Espèces','Le Misanthrope','vente'),
 (2,1,NOW() - INTERVAL 50 MINUTE,35.07,5.5,1.93,37.00,'Carte bancaire','Le Misanthrope','vente'),
 (3,1,NOW() - INTERVAL 40 MINUTE,14.22,5.5,0.78,15.00,'Espèces','Le Misanthrope','vente');
UPDATE journaux SET md5=MD5(CONCAT_WS('|',id,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason)) ORDER BY id;
SET @bis = '';
UPDATE journaux SET md5bis=(@bis := MD5(CONCAT(@bis, md5))) ORDER BY id;
INSERT INTO eticketsnew(id,nplace,status) VALUES
 (1001,2,CONCAT('1:',DATE_FORMAT(NOW(),'%Y-%m-%d %H:%i:%s'),';1:',DATE_FORMAT(NOW(),'%Y-%m-%d %H:%i:%s'))),
 (1002,1,'9:2026-01-01 20:00:00'),
 (1003,1,'17:2026-01-01 20:00:00'),
 (1004,1,'0:2026-01-01 20:00:00');
-- A journal row altered after it was written (its amount changed): the journal check of tools finds it.
INSERT INTO journaux(id,owner,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason) VALUES
 (500,1,NOW() - INTERVAL 30 MINUTE,17.06,5.5,0.94,18.00,'Carte bancaire','Tartuffe','vente');
UPDATE journaux SET md5=MD5(CONCAT_WS('|',id,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason)) WHERE id=500;
UPDATE journaux SET md5bis=MD5(CONCAT((SELECT p.md5bis FROM (SELECT md5bis FROM journaux WHERE owner=1 AND id<500 ORDER BY id DESC LIMIT 1) p),md5)) WHERE id=500;
UPDATE journaux SET ttc=1.80 WHERE id=500;
-- The reservation dialog: a show with one reservation (id 600) to open, and two prepaid e-tickets to scan into it.
INSERT INTO shows(id,owner,dt,showname,room,prices,tva,normalshowprice) VALUES
 (600,1,DATE_FORMAT(NOW() + INTERVAL 3 DAY,'%Y-%m-%d 20:30:00'),'Les Fourberies de Scapin',1,'Plein:20:0:0:0:4294967295;Réduit:15:0:0:0:4278255360;Repas:12:1:1:0:4294967295;Boisson:5:2:1:0:4294967295','5.5;20',20);
INSERT INTO reserves(id,owner,showid,date,firstname,lastname,email,phone,types,printed,origin) VALUES
 (600,1,600,NOW(),'Jean','Dupont','jean@mail.example','0600000001','0;2;0','1;0;1','guichet');
INSERT INTO eticketsnew(id,nplace,status) VALUES
 (6000000,2,'1:2026-12-01 10:00:00;1:2026-12-01 10:00:00'),
 (6000001,1,'1:2026-12-01 10:00:00');
