-- Staging database of made-up statistics, for the Jet stand-in (stubs/JetOleDb.cs): sqlite3 statistiche.db < stubs/statistiche.sql
CREATE TABLE DefinitivoEventoPrima (Evento TEXT, DataEvento DATETIME, Totale INTEGER);
INSERT INTO DefinitivoEventoPrima VALUES ('Concerto', '2026-03-15 00:00:00', 120), ('Mostra', '2026-04-02 00:00:00', 45);
CREATE TABLE DefinitivoEventoDopo (Evento TEXT, DataEvento DATETIME, Totale INTEGER);
INSERT INTO DefinitivoEventoDopo VALUES ('Concerto', '2026-03-16 00:00:00', 118), ('Mostra', '2026-04-03 00:00:00', 47);
CREATE TABLE ControlliPrima (Controllo TEXT, Esito TEXT);
INSERT INTO ControlliPrima VALUES ('Quadratura', 'OK'), ('Duplicati', 'KO');
CREATE TABLE ControlliDopo (Controllo TEXT, Esito TEXT);
INSERT INTO ControlliDopo VALUES ('Quadratura', 'OK'), ('Duplicati', 'OK');
