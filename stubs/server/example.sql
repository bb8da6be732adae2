-- Example data for the backend stand-in, account of owner 1: sign in as admin / admin (all rights), regie / regie
-- (a technician) or sacem / sacem (the SACEM sheet only). Load it again at will: rows are replaced.
REPLACE INTO users (id, owner, name, password, firstname, lastname, status, titre, nationalite, numss, numcongesspectacle, datenaissance, lieunaissance, postaladd) VALUES
 (1, 1, 'admin', 'admin', 'Alice', 'Martin', 'ALL;STATS2', 'Madame', 'Française', '2850175001001', 'CS1001', '01/01/1985', 'Paris', '1 place du Théâtre, 75001 Paris'),
 (2, 1, '', '', 'Bruno', 'Petit', 'ACTOR', 'Monsieur', 'Française', '1900269001002', 'CS1002', '02/02/1990', 'Lyon', '5 rue Molière, 69001 Lyon'),
 (3, 1, '', '', 'Chloé', 'Durand', 'REGIS', 'Madame', 'Belge', '', 'CS1003', '', 'Liège', '8 rue des Lilas, 75011 Paris'),
 (4, 1, 'sacem', 'sacem', 'Compte', 'SACEM', 'SACEM', '', '', '', '', '', '', ''),
 (5, 1, '', '', 'Paul', 'Leroy', 'AUTHOR;DIRECTOR', 'Monsieur', 'Française', '1750375001005', 'CS1005', '03/03/1975', 'Nantes', '2 quai Voltaire, 75007 Paris'),
 (6, 1, 'regie', 'regie', 'Marc', 'Blanc', 'REGIS;STATS', 'Monsieur', 'Française', '1880475001006', 'CS1006', '04/04/1988', 'Paris', '9 rue Lepic, 75018 Paris');
REPLACE INTO rooms (id, owner, name, shortname, capacity, postaladdress) VALUES
 (1, 1, 'Grande salle', 'GS', 'Places:100;Repas:30;Boissons:50', '1 place du Théâtre, 75001 Paris'),
 (2, 1, 'Petite salle', 'PS', 'Places:40;Repas:10;Boissons:20', '3 rue des Arts, 75002 Paris');
REPLACE INTO shows (id, owner, showname, dt, room, duree, status, peoples, internalid, prices, tva, dauteur, frais, astpcnv) VALUES
 (1, 1, 'Le Misanthrope', '2026-12-10 20:30:00', 1, 120, 'cachet', '2:2:118:Comédien:1;3:8:0:Régisseur:1', 'OBJ-001', 'Plein:15:0:0;Réduit:10,5:0:0;Repas:20:1:1;Boisson:4:2:1;Invitation:0:0:0', '5.5;10', 10, 50, 3.5),
 (2, 1, 'Tartuffe', '2026-12-12 19:00:00', 2, 90, 'location', '2:10:0:Comédien:1;5:0:12:Auteur:1', 'OBJ-002', 'Plein:20:0:0;Réduit:12:0:0', '5.5', 12, 0, 0),
 (3, 1, 'Le Misanthrope', '2026-12-13 20:30:00', 1, 120, 'cachet', '2:2:118:Comédien:1;3:8:0:Régisseur:1', 'OBJ-001', 'Plein:15:0:0;Réduit:10,5:0:0;Repas:20:1:1;Boisson:4:2:1;Invitation:0:0:0', '5.5;10', 10, 50, 3.5);
REPLACE INTO pms (id, owner, title, fixedvalue) VALUES
 (1, 1, 'Carte bancaire', 0),
 (2, 1, 'Chèque culture', 10);
REPLACE INTO reserves (id, owner, showid, date, origin, types, tpayd, printed, refunded) VALUES
 (1, 1, 1, '2026-12-01 10:00:00', 'web', '0;0;1;2', '60.5$1$2026-12-01 10:00$admin', '1;1;0;0', ''),
 (2, 1, 1, '2026-12-02 11:00:00', 'guichet', '0;3;3', '20$2$2026-12-02 11:00$admin;3$1$2026-12-02 11:00$admin', '', ''),
 (3, 1, 1, '2026-12-02 15:00:00', 'guichet', '1;0', '10,5$1$2026-12-02 15:00$admin', '', '0;1'),
 (4, 1, 2, '2026-12-03 09:00:00', 'web', '0;0;1', '52$1$2026-12-03 09:00$admin', '', ''),
 (5, 1, 2, '2026-12-03 09:05:00', 'web', '0;0;1', '45$2$2026-12-03 09:05$admin', '', ''),
 (6, 1, 3, '2026-12-04 18:00:00', 'guichet', '0;4', '15$1$2026-12-04 18:00$admin', '', '');
REPLACE INTO journaux (id, owner, timestamp, ht, ttva, tva, ttc, mp, spectacle, reason) VALUES
 (1, 1, '2026-12-01 10:00:00', 57.35, 5.5, 3.15, 60.5, 'Carte bancaire', 'Le Misanthrope', 'Vente'),
 (2, 1, '2026-12-02 15:05:00', -14.22, 5.5, -0.78, -15, 'Carte bancaire', 'Le Misanthrope', 'Remboursement');
REPLACE INTO companies (id, owner, infocontrat1, infocontrat2, infocontrat3, infocontrat4, infocontrat5, infocontrat6, infocontrat7) VALUES
 (1, 1, 'Compagnie du Théâtre', 'SIRET 123 456 789 00012', '1 place du Théâtre', '75001 Paris', 'Licence 2-123456', 'Alice Martin', 'Directrice');
REPLACE INTO sc (id, owner, timestamp, amount) VALUES (1, 1, '2026-12-01 23:00:00', 250);
REPLACE INTO agendas (id, owner, title, content, dtfirststart, dtfirstend, dtstart, dtend, roomid, creatorid) VALUES
 (1, 1, 'Répétition', 'Acte III', '2026-12-15 14:00:00', '2026-12-15 16:00:00', '0001-01-01', '0001-01-01', 1, 1),
 (2, 1, 'Cours de théâtre', 'Atelier adultes', '2026-12-16 10:00:00', '2026-12-16 11:30:00', '0001-01-01', '2027-01-06 23:59:59', 2, 1),
 (3, 1, 'Réunion technique', 'Lumières', '2026-12-17 09:00:00', '2026-12-17 10:00:00', '0001-01-01', '0001-01-01', 1, 6);
