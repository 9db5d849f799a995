-- Sample users for the example host, after sql/schema.sql; it first empties the tables it names.
-- Passwords: admin2026, rossi2026,
-- provvisoria (provisional, to renew at the first login), verdi2026 (inactive for 200 days).
TRUNCATE users, user_opzioni, elenco_tabelle, log_accessi;
INSERT INTO users (userid, nomepass, parola, provvisoria_pwd, tipo, nome, cognome, cf, email, datapass, datalog) VALUES
    ('ADMIN', 'admin', upper(md5(upper('admin2026'))), 'C', 'UtenteCustomer', 'Anna', 'Amministratori', 'MMNNNA80A41H501X', 'admin@example.org', now(), now()),
    ('MED01', 'mrossi', upper(md5(upper('rossi2026'))), 'C', 'Medico', 'Mario', 'Rossi', 'RSSMRA70A01H501U', 'mario.rossi@example.org', now(), now()),
    ('MED02', 'lbianchi', 'provvisoria', 'S', 'Medico', 'Luca', 'Bianchi', 'BNCLCU75B02F205Z', NULL, now(), now()),
    ('MED03', 'gverdi', upper(md5(upper('verdi2026'))), 'C', 'Medico', 'Giulia', 'Verdi', 'VRDGLI82C43L219K', NULL, now(), now() - interval '200 days'),
    ('OPER1', 'operatore', 'operatore', NULL, 'Operatore', 'Otto', 'Operatori', 'PRTTTO60A01H501A', NULL, now(), now());
INSERT INTO elenco_tabelle (tabella, chiave1) VALUES ('prv_mail_admin', '1'), ('adm_mail', 'admin@example.org'), ('prv_mail_utente', '1');
