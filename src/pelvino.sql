CREATE DATABASE pelvino;
GO
USE pelvino;
GO
-- Esquema de la base de dades pelvino (SQL Server)

CREATE TABLE comunitats (
    id int IDENTITY(1,1) PRIMARY KEY,
    nom nvarchar(100) NOT NULL
);

CREATE TABLE socis (
    id int IDENTITY(1,1) PRIMARY KEY,
    nom nvarchar(100) NOT NULL
);

CREATE TABLE esdeveniments (
    id int IDENTITY(1,1) PRIMARY KEY,
    titol nvarchar(200) NOT NULL,
    descripcio nvarchar(4000),
    data datetime2 NOT NULL,
    hora time NOT NULL,
    adreca nvarchar(200),
    id_comunitat int NOT NULL REFERENCES comunitats(id),
    latitud nvarchar(50),
    longitud nvarchar(50),
    quantitat_max nvarchar(50),
    quantitat_mínima nvarchar(50),
    preu nvarchar(50),
    pagament nvarchar(100),
    data_max datetime2 NOT NULL,
    cont_assitents nvarchar(50),
    meet nvarchar(200),
    imatge nvarchar(400)
);

CREATE TABLE documents (
    id int IDENTITY(1,1) PRIMARY KEY,
    nom nvarchar(200),
    ruta nvarchar(400),
    id_esdeveniment int NOT NULL REFERENCES esdeveniments(id)
);

CREATE TABLE valoracions (
    id_soci int NOT NULL REFERENCES socis(id),
    id_esdeveniment int NOT NULL REFERENCES esdeveniments(id),
    valoracio int NOT NULL,
    PRIMARY KEY (id_soci, id_esdeveniment)
);

CREATE TABLE assistir (
    id_soci int NOT NULL REFERENCES socis(id),
    id_esdeveniment int NOT NULL REFERENCES esdeveniments(id),
    quantitat_persones int NOT NULL,
    valoracio int NOT NULL,
    PRIMARY KEY (id_soci, id_esdeveniment)
);

-- Comunitats i socis d'exemple
INSERT INTO comunitats (nom) VALUES ('Barcelona'), ('Girona');
INSERT INTO socis (nom) VALUES ('Anna'), ('Pere');
GO
