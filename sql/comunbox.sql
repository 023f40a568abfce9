-- Users' database (Program.sqlComunbox): the columns GesFincas.login() reads.
CREATE TABLE IF NOT EXISTS users (
  id INT AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(100) NOT NULL UNIQUE,
  pass VARCHAR(100) NOT NULL,
  user_group_id INT NOT NULL
);
