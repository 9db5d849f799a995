-- The tables of the host's database that MilleSSO and the database stand-in use.
CREATE TABLE users (
    userid          text PRIMARY KEY,
    nomepass        text NOT NULL UNIQUE,
    parola          text,
    provvisoria_pwd char(1),
    tipo            text NOT NULL,
    nome            text,
    cognome         text,
    cf              text,
    email           text,
    codice_regione  text,
    level           integer NOT NULL DEFAULT 0,
    durata_pwd      integer NOT NULL DEFAULT 0,
    datapass        timestamp,
    datalog         timestamp,
    data_upd        timestamp,
    time_last       timestamp
);

CREATE TABLE user_opzioni (
    userid  text NOT NULL,
    opzione text NOT NULL,
    valore  text,
    PRIMARY KEY (userid, opzione)
);

CREATE TABLE elenco_tabelle (
    tabella text NOT NULL,
    chiave1 text
);

CREATE TABLE log_accessi (
    id            serial PRIMARY KEY,
    data          timestamp NOT NULL DEFAULT now(),
    userid        text,
    cognome       text,
    nome          text,
    cf            text,
    esito         text,
    macchina_id   text,
    nome_computer text,
    operazione    text,
    descrizione   text,
    fail_code     text,
    applicazione  text
);
