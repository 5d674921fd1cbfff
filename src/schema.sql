-- Database schema of the gradebook: the tables and columns that the program reads and writes.
-- Columns read with (int) are INT and columns read with (string) are NOT NULL.

CREATE TABLE IF NOT EXISTS classes (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  year INT NOT NULL,
  number INT NOT NULL,
  token VARCHAR(32) NOT NULL DEFAULT '',
  description VARCHAR(255) NOT NULL DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS students (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  class INT NOT NULL,
  name VARCHAR(255) NOT NULL DEFAULT '',
  surname VARCHAR(255) NOT NULL DEFAULT '',
  pesel VARCHAR(32) NOT NULL DEFAULT '',
  sid VARCHAR(64) NOT NULL DEFAULT '',
  birthdate VARCHAR(32) NOT NULL DEFAULT '',
  birthplace VARCHAR(255) NOT NULL DEFAULT '',
  address VARCHAR(255) NOT NULL DEFAULT '',
  parentsaddress VARCHAR(255) NOT NULL DEFAULT '',
  telephone VARCHAR(64) NOT NULL DEFAULT '',
  father VARCHAR(255) NOT NULL DEFAULT '',
  mother VARCHAR(255) NOT NULL DEFAULT '',
  info TEXT NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS subjects (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  class INT NOT NULL,
  subject VARCHAR(255) NOT NULL DEFAULT '',
  teacher VARCHAR(255) NOT NULL DEFAULT '',
  average INT NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

-- subject 0 is behaviour; semester 0 is the first term, 1 the second.
CREATE TABLE IF NOT EXISTS marks (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  student INT NOT NULL,
  semester INT NOT NULL,
  subject INT NOT NULL,
  mark VARCHAR(32) NOT NULL DEFAULT '',
  date VARCHAR(32) NOT NULL DEFAULT '',
  description VARCHAR(255) NOT NULL DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

-- mark: 1..6, -1 none, -2 discharged, -3 ungraded, -4 descriptive (text in description).
CREATE TABLE IF NOT EXISTS semestermarks (
  semester INT NOT NULL,
  student INT NOT NULL,
  subject INT NOT NULL,
  mark INT NOT NULL,
  description TEXT NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS attendance (
  student INT NOT NULL,
  month INT NOT NULL,
  absence INT NOT NULL DEFAULT 0,
  lateness INT NOT NULL DEFAULT 0,
  loabsence INT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS remarks (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  student INT NOT NULL,
  positive INT NOT NULL,
  text TEXT NOT NULL
) DEFAULT CHARSET=utf8mb4;

-- type is an Engine.Field value; each text is kept once per type.
CREATE TABLE IF NOT EXISTS autocompletion (
  type INT NOT NULL,
  text VARCHAR(255) NOT NULL,
  UNIQUE KEY type_text (type, text)
) DEFAULT CHARSET=utf8mb4;
