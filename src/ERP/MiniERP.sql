-- MiniERP schema: the tables the door keypad reads and writes. SQL that both SQL Server and
-- SQLite (the stand-in in stubs/SqlServer) read.
create table Pais (idPais int primary key, nombre nvarchar(100) not null);
create table TipoContacto (idTipoContacto int primary key, nombre nvarchar(100) not null);
create table EntidadBancaria (idEntidadBancaria int primary key, nombre nvarchar(100) not null);
create table Alumno (numAlumno bigint primary key, nombre nvarchar(100) not null, fotografia image null);
create table Acceso (numAlumno bigint not null references Alumno (numAlumno), momento datetime not null);
create table AlumnoCobroCargo (numAlumno bigint not null references Alumno (numAlumno), fecha datetime not null, importe decimal(10,2) not null, fechaCobro datetime null);
